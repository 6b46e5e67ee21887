/*
 * Checks the mode dialog's result and title per UI culture, and Localization's lookup with English
 * fallback.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolleFen.Tests
{
    public class ModeDialogTests
    {
        [Theory]
        [InlineData(0, false)]
        [InlineData(2, true)]
        public void EachButtonGivesOkWithItsMode(int button, bool fullMode)
        {
            var dlg = new ModeDialog();
            dlg.Show();
            ((Button)dlg.Controls[button]).PerformClick();
            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            Assert.Equal(fullMode, dlg.FullMode);
        }

        [Theory]
        [InlineData("ru-RU", "Выбор режима")]
        [InlineData("fr-FR", "Choix du mode")]
        [InlineData("zh-CN", "模式选择")]
        [InlineData("de-DE", "Select Mode")]
        public void TableFollowsUiCulture(string culture, string title)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            using (var dlg = new ModeDialog()) Assert.Equal(title, dlg.Text);
        }

        [Fact]
        public void LocalizationLooksUpCurrentLanguageAndFallsBack()
        {
            Localization.SetLang("ru");
            Assert.Equal("Отмена", Localization.L("btnCancel"));
            Assert.Equal("noSuchKey", Localization.L("noSuchKey"));
            Localization.SetLang("de");
            // A language without a table falls back to English.
            Assert.Equal("en", Localization.CurrentLang);
            Assert.Equal("Cancel", Localization.L("btnCancel"));
        }
    }
}
