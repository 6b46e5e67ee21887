/*
 * Shows a modal startup window offering two modes and reports the choice through the public
 * FullMode field. Its texts come from its own five-key table, picked by the current thread's UI
 * culture rather than by Localization. Each button sets FullMode, sets DialogResult to OK and
 * closes. Closing the window any other way leaves DialogResult not OK and FullMode false, which
 * Program treats as quitting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Collections.Generic;

namespace SolleFen
{
    public class ModeDialog : Form
    {
        /// <summary>
        /// Filled once in the constructor; every indexer read below expects the keys Title,
        /// BasicMode, DescBasic, FullMode and DescFull, which each table in GetLocalization
        /// supplies.
        /// </summary>
        private Dictionary<string, string> loc;

        /// <summary>
        /// Read by the caller after ShowDialog returns; it only carries a choice when the result is
        /// OK.
        /// </summary>
        public bool FullMode = false;

        public ModeDialog()
        {
            // A two-letter code, e.g. "ru" for ru-RU or "fr" for fr-CA, so every regional variant
            // shares one table.
            string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
            loc = GetLocalization(lang);

            Text = loc["Title"];
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            // Sized for the stack below: basic button at 22–66, its label at 69–119, full button
            // at 129–173, its label at 176–231, leaving a margin inside the 255-pixel height.
            ClientSize = new Size(500, 255);

            Button btnBasic = new Button { Text = loc["BasicMode"], Left = 30, Top = 22, Width = 440, Height = 44, Font = new Font("Segoe UI", 13, FontStyle.Bold) };
            Button btnFull = new Button { Text = loc["FullMode"], Left = 30, Top = 129, Width = 440, Height = 44, Font = new Font("Segoe UI", 13, FontStyle.Bold) };
            // Top is taken from the button's Bottom, so moving a button moves its description too;
            // with AutoSize off the fixed 440 width wraps the text, and the explicit newlines in
            // the English and Russian texts force breaks.
            Label lblDescBasic = new Label { Text = loc["DescBasic"], AutoSize = false, Left = 30, Top = btnBasic.Bottom + 3, Width = 440, Height = 50, Font = new Font("Segoe UI", 8), TextAlign = ContentAlignment.MiddleCenter };
            lblDescBasic.UseCompatibleTextRendering = true; // кирилица!
            Label lblDescFull = new Label { Text = loc["DescFull"], AutoSize = false, Left = 30, Top = btnFull.Bottom + 3, Width = 440, Height = 55, Font = new Font("Segoe UI", 8), TextAlign = ContentAlignment.MiddleCenter };
            lblDescFull.UseCompatibleTextRendering = true;
            
            // FullMode is assigned before DialogResult, so the value is already in place when
            // ShowDialog returns OK.
            btnBasic.Click += (s, e) => { FullMode = false; DialogResult = DialogResult.OK; Close(); };
            btnFull.Click += (s, e) => { FullMode = true; DialogResult = DialogResult.OK; Close(); };

            Controls.Add(btnBasic); Controls.Add(lblDescBasic);
            Controls.Add(btnFull); Controls.Add(lblDescFull);
        }

        /// <summary>
        /// Any code other than ru, fr and zh, including an empty one, gets English; a new case must
        /// supply all five keys, or the constructor's indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> GetLocalization(string lang)
        {
            switch (lang)
            {
                case "ru":
                    return new Dictionary<string, string>
                    {
                        ["Title"] = "Выбор режима",
                        ["BasicMode"] = "Базовый режим",
                        ["DescBasic"] = "Простой режим, если вы не знаете, какие настройки использовать,\nили используете слабое по техническим характеристикам устройство.",
                        ["FullMode"] = "Полный режим",
                        ["DescFull"] = "Расширенный режим: позволяет выбирать все настройки\nдля оптимизации конвертации видео — выбор кодека, версии FFMPEG и др."
                    };
                case "fr":
                    return new Dictionary<string, string>
                    {
                        ["Title"] = "Choix du mode",
                        ["BasicMode"] = "Mode simple",
                        ["DescBasic"] = "Mode simple pour les utilisateurs inexpérimentés ou sur matériel faible.",
                        ["FullMode"] = "Mode complet",
                        ["DescFull"] = "Mode avancé pour le choix de tous les paramètres de conversion vidéo."
                    };
                case "zh":
                    return new Dictionary<string, string>
                    {
                        ["Title"] = "模式选择",
                        ["BasicMode"] = "基础模式",
                        ["DescBasic"] = "适用于不熟悉设置或使用低性能设备的用户的简单模式。",
                        ["FullMode"] = "完整模式",
                        ["DescFull"] = "高级模式：可自定义所有视频转换参数，例如编解码器、FFMPEG版本等。"
                    };
                default: // English
                    return new Dictionary<string, string>
                    {
                        ["Title"] = "Select Mode",
                        ["BasicMode"] = "Basic mode",
                        ["DescBasic"] = "Simple mode if you are unsure what settings to use\nor you are using a low-performance device.",
                        ["FullMode"] = "Full mode",
                        ["DescFull"] = "Advanced mode: lets you choose all conversion settings,\nsuch as codec, FFMPEG version, and more."
                    };
            }
        }
    }
}
