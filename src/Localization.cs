/*
 * Holds the UI text table and the chosen UI language, and turns a string key into text for that
 * language. DetectSystemLang suggests a code from the installed OS UI culture. SetLang checks a
 * code against Languages, stores it in CurrentLang and sets the calling thread's UI culture. L
 * reads CurrentLang on every call, so text fetched after SetLang uses the new language, while
 * strings fetched earlier are not refreshed here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace SolleFen
{
    /// <summary>
    /// Static and shared by the whole process: CurrentLang is one global value, not one per form or
    /// per thread, while SetLang changes the UI culture only of the thread that calls it.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Maps a language code to its display name and is the whitelist SetLang checks; a code
        /// missing here can never become CurrentLang, even if the translation table has text for
        /// it.
        /// </summary>
        public static readonly Dictionary<string, string> Languages = new Dictionary<string, string>
        {
            {"en", "English"},
            {"ru", "Русский"},
            {"zh", "简体中文"}
        };

        /// <summary>
        /// Starts as "en" and is assigned only in SetLang, so it always holds one of the Languages
        /// keys.
        /// </summary>
        public static string CurrentLang { get; private set; } = "en";

        // Translations dictionary: key => lang => string
        private static readonly Dictionary<string, Dictionary<string, string>> _data = new Dictionary<string, Dictionary<string, string>>()
        {
            { "btnBrowseInput", new Dictionary<string, string> {
                {"en", "Browse..."},
                {"ru", "Обзор..."},
                {"zh", "浏览..."},
                {"de", "Durchsuchen..."},
                {"es", "Examinar..."},
                {"fr", "Parcourir..."},
                {"ja", "参照..."},
                {"ko", "찾기..."},
                {"pt", "Procurar..."},
                {"tr", "Gözat..."}
            }},
            { "btnBrowseOutput", new Dictionary<string, string> { { "en", "Browse..." }, { "ru", "Обзор..." }, { "zh", "浏览..." } }},
            { "lblInput", new Dictionary<string, string> { { "en", "Input Video:" }, { "ru", "Входной видеофайл:" }, { "zh", "输入视频：" } }},
            { "lblOutput", new Dictionary<string, string> { { "en", "Output Folder:" }, { "ru", "Папка вывода:" }, { "zh", "输出文件夹：" } }},
            { "btnConvert", new Dictionary<string, string> { { "en", "Convert to GC" }, { "ru", "Конвертировать в GC" }, { "zh", "转换为GC" } }},
            { "btnCancel", new Dictionary<string, string> { { "en", "Cancel" }, { "ru", "Отмена" }, { "zh", "取消" } }},
            { "lblStatus", new Dictionary<string, string> { { "en", "Ready" }, { "ru", "Готово" }, { "zh", "就绪" } }},
            { "msgNoInput", new Dictionary<string, string> { { "en", "Select an input video file." }, { "ru", "Выберите входной видеофайл." }, { "zh", "请选择输入视频文件。" } }},
            { "statusDone", new Dictionary<string, string> { { "en", "Done:" }, { "ru", "Завершено:" }, { "zh", "完成：" } }},
            { "statusError", new Dictionary<string, string> { { "en", "Error:" }, { "ru", "Ошибка:" }, { "zh", "错误：" } }},

            { "lblCodec", new Dictionary<string, string> {
                {"en", "Codec:"}, {"ru", "Кодек:"}, {"zh", "编解码器:"}, {"de", "Codec:"}, {"es", "Códec:"}, {"fr", "Codec :"}, {"ja", "コーデック:"}, {"ko", "코덱:"}, {"pt", "Codec:"}, {"tr", "Codec:"}
            }},
            { "lblPreset", new Dictionary<string, string> { { "en", "Preset:" }, { "ru", "Пресет:" }, { "zh", "预设:" } }},
            { "lblAspect", new Dictionary<string, string> { { "en", "Aspect Ratio:" }, { "ru", "Соотношение сторон:" }, { "zh", "纵横比:" } }},
            
            { "chkKeepSubs", new Dictionary<string, string> { { "en", "Keep internal subtitles (MP4 only)" }, { "ru", "Сохранить встроенные субтитры (только MP4)" }, { "zh", "保留内置字幕（仅MP4）" } }},

            { "lblProfile", new Dictionary<string, string> {
                {"en", "Profile:"}, {"ru", "Профиль:"}, {"zh", "配置文件:"}, {"de", "Profil:"}, {"es", "Perfil:"}, {"fr", "Profil:"}, {"ja", "プロファイル:"}, {"ko", "프로필:"}, {"pt", "Perfil:"}, {"tr", "Profil:"}
            }},
            { "lblScale", new Dictionary<string, string> { { "en", "Scale:" }, { "ru", "Масштаб:" }, { "zh", "缩放:" } }},
            { "lblScaleOut", new Dictionary<string, string> { { "en", "Output:" }, { "ru", "Выход:" }, { "zh", "输出:" } }},

            { "chkUnlockLimits", new Dictionary<string, string> {
                {"en", "Unlock Aspect/Scale Limits"}, {"ru", "Разблокировать ограничения"}, {"zh", "解锁纵横比/缩放限制"}, {"de", "Aspekt-/Skalierungslimits aufheben"}, {"es", "Desbloquear límites de proporción/escala"}, {"fr", "Débloquer les limites d'aspect/échelle"}, {"ja", "アスペクト比/スケール制限を解除"}, {"ko", "종횡비/크기 제한 해제"}, {"pt", "Desbloquear limites de proporção/escala"}, {"tr", "En/Ölçek Sınırlarını Kaldır"}
            }},

            { "chkAllowSmaller", new Dictionary<string, string> { { "en", "Allow scale smaller than recommended" }, { "ru", "Разрешить масштаб меньше рекомендованного" }, { "zh", "允许缩放比推荐小" } }},
            { "chkWarpAR", new Dictionary<string, string> { { "en", "Auto aspect ratio" }, { "ru", "Автоматическое соотношение" }, { "zh", "自动纵横比" } }},

            { "btnFFmpegActions", new Dictionary<string, string> {
                {"en", "FFmpeg Actions"}, {"ru", "Действия FFmpeg"}, {"zh", "FFmpeg操作"}, {"de", "FFmpeg-Aktionen"}, {"es", "Acciones FFmpeg"}, {"fr", "Actions FFmpeg"}, {"ja", "FFmpeg操作"}, {"ko", "FFmpeg 작업"}, {"pt", "Ações FFmpeg"}, {"tr", "FFmpeg İşlemleri"}
            }},

            { "chkAltProfile", new Dictionary<string, string> { { "en", "Alternative profile (may be slower)" }, { "ru", "Альтернативный профиль (может быть медленнее)" }, { "zh", "替代配置文件（可能更慢）" } }},
            { "chkGPU", new Dictionary<string, string> { { "en", "GPU Acceleration (experimental)" }, { "ru", "Ускорение GPU (экспериментально)" }, { "zh", "GPU加速(实验性)" } }},

            { "menuLanguageTitle", new Dictionary<string, string> {
                {"en", "Set Language"}, {"ru", "Язык"}, {"zh", "设置语言"}, {"de", "Sprache festlegen"}, {"es", "Establecer idioma"}, {"fr", "Définir la langue"}, {"ja", "言語設定"}, {"ko", "언어 설정"}, {"pt", "Definir idioma"}, {"tr", "Dil Ayarla"}
            }},

            { "menuAspectSquare", new Dictionary<string, string> { { "en", "Square (1 x 1)" }, { "ru", "Квадрат (1 x 1)" }, { "zh", "正方形 (1 x 1)" } }},
            { "menuWarpSquare", new Dictionary<string, string> { { "en", "Square (1 x 1)" }, { "ru", "Квадрат (1 x 1)" }, { "zh", "正方形 (1 x 1)" } }},
            { "menuAspectStd", new Dictionary<string, string> { { "en", "Standard (4 x 3)" }, { "ru", "Стандарт (4 x 3)" }, { "zh", "标准 (4 x 3)" } }},
            { "menuWarpStd", new Dictionary<string, string> { { "en", "Standard (4 x 3)" }, { "ru", "Стандарт (4 x 3)" }, { "zh", "标准 (4 x 3)" } }},
            { "menuAspectWidescreen", new Dictionary<string, string> { { "en", "Widescreen (16 x 9)" }, { "ru", "Широкий (16 x 9)" }, { "zh", "宽屏 (16 x 9)" } }},
            { "menuWarpWidescreen", new Dictionary<string, string> { { "en", "Widescreen (16 x 9)" }, { "ru", "Широкий (16 x 9)" }, { "zh", "宽屏 (16 x 9)" } }},
            { "menuAspectCinemascope", new Dictionary<string, string> { { "en", "Cinemascope (21 x 9)" }, { "ru", "Синемаскоп (21 x 9)" }, { "zh", "电影宽屏 (21 x 9)" } }},
            { "menuWarpCinemascope", new Dictionary<string, string> { { "en", "Cinemascope (21 x 9)" }, { "ru", "Синемаскоп (21 x 9)" }, { "zh", "电影宽屏 (21 x 9)" } }},
            { "menuAspectVertical", new Dictionary<string, string> { { "en", "Vertical / Portrait (9 x 16)" }, { "ru", "Вертикальный (9 x 16)" }, { "zh", "竖屏 / 人像 (9 x 16)" } }},
            { "menuWarpVertical", new Dictionary<string, string> { { "en", "Vertical / Portrait (9 x 16)" }, { "ru", "Вертикальный (9 x 16)" }, { "zh", "竖屏 / 人像 (9 x 16)" } }}
        };

        /// <summary>
        /// The translation table maps a key, matched case-sensitively, to a dictionary from
        /// language code to text. Lookup falls back from the current language to English, then to
        /// whatever entry comes first, and finally to the key itself. For example, with CurrentLang
        /// "ru", L("btnCancel") gives "Отмена", while L("missing") returns "missing", so an absent
        /// key shows on screen as its own name instead of throwing.
        /// </summary>
        public static string L(string key)
        {
            if (_data.ContainsKey(key))
            {
                var d = _data[key];
                // Every entry in the table has an "en" value, so with this data the English step
                // answers whenever the current code is absent for a key.
                if (d.ContainsKey(CurrentLang)) return d[CurrentLang];
                if (d.ContainsKey("en")) return d["en"];
                // Reached only by an entry lacking both codes; an entry with no languages at all,
                // or whose first value is null, yields the key.
                return d.Values.FirstOrDefault() ?? key;
            }
            return key;
        }

        /// <summary>
        /// Any code not in Languages, such as "de" or "ja", is replaced by "en" before anything is
        /// stored; a null code makes the ContainsKey check throw ArgumentNullException.
        /// </summary>
        public static void SetLang(string lang)
        {
            if (!Languages.ContainsKey(lang)) lang = "en";
            CurrentLang = lang;
            // After the whitelist step the code is always "en", "ru" or "zh", all valid culture
            // names, so this constructor does not throw; this sets the same property ModeDialog
            // reads to pick its texts.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
        }

        /// <summary>
        /// Reads the culture the OS was installed with, not the current thread's, so an earlier
        /// SetLang call does not change its answer.
        /// </summary>
        public static string DetectSystemLang()
        {
            // Regional variants collapse to one code: "ru" for ru-RU, and "zh" for both zh-CN and
            // zh-TW, so a Traditional Chinese system also gets the "zh" texts.
            var cur = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
            if (Languages.ContainsKey(cur)) return cur;
            // "zh" is already a Languages key and returns in the check above; "ja" and "ko" are
            // returned here although Languages lacks them, so handing either to SetLang yields
            // "en".
            if (cur == "zh") return "zh";
            if (cur == "ja") return "ja";
            if (cur == "ko") return "ko";

            // For example, de-DE gives "de", which matches none of the checks and ends here.
            return "en"; // fallback
        }
    }
}
