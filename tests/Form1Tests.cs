/*
 * Exercises Form1 end to end through its controls, found by name as a user would use them. Each
 * test builds a short clip with ffmpeg in a fresh temporary folder, sets controls, clicks Convert
 * and pumps messages until the button comes back. It then checks the result with ffprobe or ffmpeg
 * output, so ffmpeg and ffprobe must be runnable by name. Dispose closes the form, resets the
 * static full-mode flag and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SolleFen.Tests
{
    /// <summary>
    /// Drives Form1 as a user does, on videos made with ffmpeg's lavfi sources.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SolleFenTests" + Guid.NewGuid().ToString("N"));
        private Form1 form;

        public Form1Tests() => Directory.CreateDirectory(dir);

        public void Dispose()
        {
            form?.Dispose();
            // Program.FullMode is static; resetting it keeps one test's mode from leaking into the
            // next.
            Program.FullMode = false;
            Directory.Delete(dir, true);
        }

        // Runs a tool and gives its standard output followed by its standard error.
        private static string Run(string tool, string arguments)
        {
            using (var p = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Standard error is read asynchronously while standard output is read, so neither
                // pipe can fill and block the tool.
                var error = p.StandardError.ReadToEndAsync();
                return p.StandardOutput.ReadToEnd() + error.Result;
            }
        }

        private string MakeVideo(string video = "testsrc=d=2:s=320x240", string extra = "")
        {
            string path = Path.Combine(dir, "clip.mp4");
            // The 60-second tone is cut to the video's length by -shortest. The fixed name
            // "clip.mp4" makes the form write "clip_GC.mp4" into the same folder.
            Run("ffmpeg", "-v error -y -f lavfi -i " + video + " -f lavfi -i sine=d=60 " + extra + " -shortest -pix_fmt yuv420p \"" + path + "\"");
            return path;
        }

        /// <summary>
        /// Prints one comma-separated line per stream.
        /// </summary>
        private static string Probe(string file) => Run("ffprobe", "-v error -show_entries stream=codec_name,profile,width,height -of csv=p=0 \"" + file + "\"");

        private T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        private string Status => Find<Label>("lblStatus").Text;

        private void Open(bool fullMode)
        {
            Program.FullMode = fullMode;
            form = new Form1();
            form.Show();
        }

        /// <summary>
        /// Pumps messages so the form's BeginInvoke callbacks run. After three minutes it returns
        /// without failing, leaving the assertions to report the problem.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed < TimeSpan.FromMinutes(3))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // Converts the file, waits for the end and gives the output's path.
        private string Convert(string input)
        {
            Find<TextBox>("txtInput").Text = input;
            Find<Button>("btnConvert").PerformClick();
            // Convert is disabled while FFmpeg runs; for a missing input it never gets disabled,
            // so this returns at once.
            WaitFor(() => Find<Button>("btnConvert").Enabled);
            return Path.Combine(dir, "clip_GC.mp4");
        }

        [Fact]
        public void BasicModeWritesGcFileAt720pWithAudio()
        {
            Open(false);
            Assert.False(Find<Panel>("panelFull").Visible);
            string output = Convert(MakeVideo());
            Assert.StartsWith(Localization.L("statusDone"), Status);
            // Basic-mode defaults are libx264 with the high profile at 720 pixels and 16:9, so
            // 1280x720.
            Assert.Equal("h264,High,1280,720\naac,LC\n", Probe(output));
        }

        [Fact]
        public void EmptyInputShowsMessageAndStartsNothing()
        {
            Open(false);
            Convert("");
            Assert.Equal(Localization.L("msgNoInput"), Status);
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void CancelStopsAndDeletesOutput()
        {
            Open(false);
            // A 60-second clip keeps the conversion running past its first percentage, so Cancel
            // hits a live process.
            string input = MakeVideo("testsrc=d=60:s=640x480", "-preset ultrafast");
            Find<TextBox>("txtInput").Text = input;
            Find<Button>("btnConvert").PerformClick();
            WaitFor(() => Status.EndsWith("%"));
            Find<Button>("btnCancel").PerformClick();
            Assert.Equal(Localization.L("lblStatus"), Status);
            // Only the input is left: the partial "clip_GC.mp4" has been deleted.
            Assert.Equal(new[] { input }, Directory.GetFiles(dir));
            Assert.True(Find<Button>("btnConvert").Enabled);
        }

        [Fact]
        public void LanguageMenuChangesTexts()
        {
            Open(true);
            ((ToolStripMenuItem)form.MainMenuStrip.Items["menuLanguageTitle"]).DropDownItems["ru"].PerformClick();
            Assert.Equal("Конвертировать в GC", Find<Button>("btnConvert").Text);
            Assert.Equal("Выход: 1280x720", Find<Label>("lblScaleOut").Text);
        }

        [Theory]
        [InlineData(1, true, "hevc,Main 10,1280,720")]
        [InlineData(0, false, "h264,Constrained Baseline,1280,720")]
        public void CodecAndProfileReachTheOutput(int codec, bool altProfile, string probe)
        {
            Open(true);
            Find<ComboBox>("cmbCodec").SelectedIndex = codec;
            Find<ComboBox>("cmbPreset").SelectedItem = "ultrafast";
            Find<ComboBox>("cmbProfile").SelectedItem = "baseline";
            Find<CheckBox>("chkAltProfile").Checked = altProfile;
            Assert.Equal(codec == 0, Find<ComboBox>("cmbProfile").Enabled);
            // libx265 with the alternative profile gives Main 10; libx264 with baseline is
            // reported by ffprobe as Constrained Baseline.
            Assert.StartsWith(probe + "\n", Probe(Convert(MakeVideo())));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void KeepSubtitlesKeepsTextSubtitles(bool keep)
        {
            File.WriteAllText(Path.Combine(dir, "subs.srt"), "1\n00:00:00,000 --> 00:00:01,500\nHello\n");
            // The subtitle file becomes a third input and is mapped in as a mov_text stream, so
            // the input has something to keep or drop.
            string input = MakeVideo(extra: "-i \"" + Path.Combine(dir, "subs.srt") + "\" -map 0 -map 1 -map 2 -c:s mov_text");
            Open(true);
            Find<CheckBox>("chkKeepSubs").Checked = keep;
            Assert.Equal(keep, Probe(Convert(input)).Contains("mov_text"));
        }

        [Fact]
        public void GpuWithoutGpuShowsFfmpegError()
        {
            Open(true);
            // Expects a machine without a usable NVENC encoder, so FFmpeg exits with an error and
            // its last line follows the error text.
            Find<CheckBox>("chkGPU").Checked = true;
            Convert(MakeVideo());
            Assert.StartsWith(Localization.L("statusError") + " ", Status);
        }

        [Fact]
        public void AspectAndScaleSetTheFrame()
        {
            Open(true);
            Find<Button>("btnAspect").ContextMenuStrip.Items["menuAspectStd"].PerformClick();
            Find<NumericUpDown>("numScale").Value = 480;
            Assert.EndsWith(" 640x480", Find<Label>("lblScaleOut").Text);
            // 4:3 at 480 gives 480*4/3 = 640, so the frame is 640x480.
            Assert.Contains(",640,480\n", Probe(Convert(MakeVideo())));
        }

        // A white 16:9 picture in a 9:16 frame: letterboxed with auto aspect, filling it when warped.
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void VerticalFrameLetterboxesOrWarps(bool autoAspect, bool fills)
        {
            Open(true);
            Find<Button>("btnAspect").ContextMenuStrip.Items["menuAspectVertical"].PerformClick();
            // Unlocking limits enables chkWarpAR. The 9:16 frame at 720 is 404x720.
            Find<CheckBox>("chkUnlockLimits").Checked = true;
            Find<CheckBox>("chkWarpAR").Checked = autoAspect;
            Find<Button>("btnWarp").ContextMenuStrip.Items["menuWarpVertical"].PerformClick();
            string output = Convert(MakeVideo("color=white:d=1:s=640x360"));
            var size = Regex.Match(Probe(output), @",(\d+),(\d+)");
            Assert.True(int.Parse(size.Groups[1].Value) < int.Parse(size.Groups[2].Value));
            // cropdetect reports the area that is not black; the last report is used. A
            // letterboxed 16:9 white picture leaves bars above and below, so its crop height is
            // below the frame height, while the warped picture fills it.
            var crop = Regex.Matches(Run("ffmpeg", "-i \"" + output + "\" -vf cropdetect=round=2 -f null -"), @"crop=\d+:(\d+)").Cast<Match>().Last();
            Assert.Equal(fills, crop.Groups[1].Value == size.Groups[2].Value);
        }

        [Fact]
        public void LimitsFollowTheirCheckBoxes()
        {
            Open(true);
            var scale = Find<NumericUpDown>("numScale");
            Assert.Equal(480, scale.Minimum);
            Find<CheckBox>("chkAllowSmaller").Checked = true;
            Assert.Equal(144, scale.Minimum);
            Assert.Equal(1080, scale.Maximum);
            Assert.False(Find<CheckBox>("chkWarpAR").Enabled);
            Find<CheckBox>("chkUnlockLimits").Checked = true;
            Assert.Equal(2160, scale.Maximum);
            // With 2160 chosen and auto aspect off, relocking must clamp the value to 1080 and
            // turn auto aspect back on.
            scale.Value = 2160;
            Find<CheckBox>("chkWarpAR").Checked = false;
            Find<CheckBox>("chkUnlockLimits").Checked = false;
            Assert.Equal(1080, scale.Value);
            Assert.True(Find<CheckBox>("chkWarpAR").Checked);
        }
    }
}
