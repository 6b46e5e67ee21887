/*
 * Converts one video file into an MP4 file named after the input with a "_GC" suffix by running
 * FFmpeg as a child process, and shows its progress in a window whose texts come from
 * Localization. The constructor builds every control, wires its handlers and ends with ApplyTexts.
 * Settings flow into FrameSize and BuildArguments when Convert is clicked. StartConversion stores
 * the process in the ffmpeg field and hands it to a background thread running ReadProgress. That
 * thread posts results back with BeginInvoke, and Cancel clears the field first so late updates
 * from a killed run are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace SolleFen
{
    /// <summary>
    /// The main window: converts one video into an MP4 "GC" file with FFmpeg. Every control or
    /// menu item that shows a Localization string is named after its key, so ApplyTexts sets them
    /// all. The settings block is shown only in full mode; basic mode uses its defaults.
    /// </summary>
    public class Form1 : Form
    {
        // The ratios of the aspect and warp menus, in the order of their items.
        private static readonly string[] ratioNames = { "Square", "Std", "Widescreen", "Cinemascope", "Vertical" };
        /// <summary>
        /// Each row is width then height for the ratioNames entry at the same index; aspect and
        /// warp index into both arrays, so the two must stay the same length and order.
        /// </summary>
        private static readonly int[,] ratios = { { 1, 1 }, { 4, 3 }, { 16, 9 }, { 21, 9 }, { 9, 16 } };

        /// <summary>
        /// Holds the language title and every item built by RatioMenu, because ToolStrip items are
        /// not Controls and ApplyTexts would not reach them by walking the control tree.
        /// </summary>
        private readonly List<ToolStripMenuItem> menuItems = new List<ToolStripMenuItem>();
        private readonly ToolStripMenuItem menuLanguageTitle;
        private readonly TextBox txtInput, txtOutput;
        private readonly Button btnConvert, btnCancel, btnAspect, btnWarp;
        private readonly ProgressBar progressBar;
        private readonly Label lblStatus, lblScaleOut;
        private readonly ComboBox cmbCodec, cmbPreset, cmbProfile;
        private readonly CheckBox chkAltProfile, chkGPU, chkKeepSubs, chkWarpAR, chkAllowSmaller, chkUnlockLimits;
        private readonly NumericUpDown numScale;
        /// <summary>
        /// Both start at index 2, 16:9, which gives the 1280x720 default frame at the default scale
        /// of 720.
        /// </summary>
        private int aspect = 2, warp = 2;
        private string ffmpegPath = "ffmpeg";
        /// <summary>
        /// The running conversion, or null when none runs; ReadProgress compares it with its own
        /// process to learn whether its run is still the current one.
        /// </summary>
        private Process ffmpeg;
        private string outputFile;

        public Form1()
        {
            // The language must be set before ApplyTexts runs at the end of the constructor.
            Localization.SetLang(Localization.DetectSystemLang());
            Text = "SolleFen";
            StartPosition = FormStartPosition.CenterScreen;
            // Y position of the Convert and Cancel buttons; the progress bar and status label sit
            // 40 and 70 below it, hence the extra 95 of client height.
            int bottom = Program.FullMode ? 290 : 100;
            ClientSize = new Size(704, bottom + 95);

            menuLanguageTitle = new ToolStripMenuItem { Name = "menuLanguageTitle" };
            menuItems.Add(menuLanguageTitle);
            foreach (var language in Localization.Languages)
            {
                // Language items show the name from Localization.Languages and are not added to
                // menuItems, so ApplyTexts only changes their check mark.
                var item = new ToolStripMenuItem(language.Value) { Name = language.Key };
                item.Click += (s, e) =>
                {
                    Localization.SetLang(language.Key);
                    ApplyTexts();
                };
                menuLanguageTitle.DropDownItems.Add(item);
            }
            var menu = new MenuStrip();
            menu.Items.Add(menuLanguageTitle);
            Controls.Add(menu);
            MainMenuStrip = menu;

            Add(this, new Label { Name = "lblInput" }, 12, 38, 125);
            txtInput = Add(this, new TextBox { Name = "txtInput" }, 140, 35, 444);
            var btnBrowseInput = Add(this, new Button { Name = "btnBrowseInput" }, 592, 34, 100);
            Add(this, new Label { Name = "lblOutput" }, 12, 68, 125);
            txtOutput = Add(this, new TextBox { Name = "txtOutput" }, 140, 65, 444);
            var btnBrowseOutput = Add(this, new Button { Name = "btnBrowseOutput" }, 592, 64, 100);

            // Full-mode block: its controls keep their defaults while it is hidden.
            var panelFull = Add(this, new Panel { Name = "panelFull", Height = 185, Visible = Program.FullMode }, 12, 100, 680);
            Add(panelFull, new Label { Name = "lblCodec" }, 0, 3, 80);
            cmbCodec = Add(panelFull, new ComboBox { Name = "cmbCodec", DropDownStyle = ComboBoxStyle.DropDownList }, 85, 0, 110);
            cmbCodec.Items.AddRange(new object[] { "libx264", "libx265" });
            Add(panelFull, new Label { Name = "lblPreset" }, 215, 3, 80);
            cmbPreset = Add(panelFull, new ComboBox { Name = "cmbPreset", DropDownStyle = ComboBoxStyle.DropDownList }, 300, 0, 110);
            cmbPreset.Items.AddRange(new object[] { "ultrafast", "superfast", "veryfast", "faster", "fast", "medium", "slow", "slower", "veryslow" });
            Add(panelFull, new Label { Name = "lblProfile" }, 430, 3, 90);
            cmbProfile = Add(panelFull, new ComboBox { Name = "cmbProfile", DropDownStyle = ComboBoxStyle.DropDownList }, 525, 0, 110);
            cmbProfile.Items.AddRange(new object[] { "baseline", "main", "high" });
            // The handler is attached before SelectedIndex is set so it also runs for the initial
            // value; BuildArguments uses the profile list only for libx264.
            cmbCodec.SelectedIndexChanged += (s, e) => cmbProfile.Enabled = cmbCodec.SelectedIndex == 0;
            cmbCodec.SelectedIndex = 0;
            cmbPreset.SelectedItem = "medium";
            cmbProfile.SelectedItem = "high";

            chkAltProfile = Add(panelFull, new CheckBox { Name = "chkAltProfile" }, 0, 30, 340);
            chkGPU = Add(panelFull, new CheckBox { Name = "chkGPU" }, 345, 30, 335);
            chkKeepSubs = Add(panelFull, new CheckBox { Name = "chkKeepSubs" }, 0, 58, 340);
            var btnFFmpegActions = Add(panelFull, new Button { Name = "btnFFmpegActions" }, 345, 56, 160);

            Add(panelFull, new Label { Name = "lblAspect" }, 0, 93, 200);
            btnAspect = Add(panelFull, new Button { Name = "btnAspect" }, 205, 88, 180);
            RatioMenu("menuAspect", btnAspect, i => aspect = i);
            Add(panelFull, new Label { Name = "lblScale" }, 395, 93, 70);
            numScale = Add(panelFull, new NumericUpDown { Name = "numScale", Minimum = 480, Maximum = 1080, Value = 720 }, 470, 90, 70);
            numScale.ValueChanged += (s, e) => UpdateFrame();
            lblScaleOut = Add(panelFull, new Label { Name = "lblScaleOut" }, 545, 93, 135);

            // Auto aspect starts checked and locked, and btnWarp starts disabled to match; only
            // the unlock box below enables them.
            chkWarpAR = Add(panelFull, new CheckBox { Name = "chkWarpAR", Checked = true, Enabled = false }, 0, 125, 200);
            btnWarp = Add(panelFull, new Button { Name = "btnWarp", Enabled = false }, 205, 122, 180);
            RatioMenu("menuWarp", btnWarp, i => warp = i);
            chkWarpAR.CheckedChanged += (s, e) => btnWarp.Enabled = !chkWarpAR.Checked;
            chkAllowSmaller = Add(panelFull, new CheckBox { Name = "chkAllowSmaller" }, 0, 155, 340);
            // Allows heights down to 144 instead of 480 without touching the maximum.
            chkAllowSmaller.CheckedChanged += (s, e) => numScale.Minimum = chkAllowSmaller.Checked ? 144 : 480;
            chkUnlockLimits = Add(panelFull, new CheckBox { Name = "chkUnlockLimits" }, 345, 155, 335);
            chkUnlockLimits.CheckedChanged += (s, e) =>
            {
                // Lowering the maximum clamps a higher value, as the tests check for 2160 falling
                // to 1080. Forcing chkWarpAR back to checked fires its own handler, which disables
                // btnWarp again.
                numScale.Maximum = chkUnlockLimits.Checked ? 2160 : 1080;
                chkWarpAR.Enabled = chkUnlockLimits.Checked;
                if (!chkUnlockLimits.Checked) chkWarpAR.Checked = true;
            };

            btnConvert = Add(this, new Button { Name = "btnConvert", Height = 30 }, 12, bottom, 335);
            btnCancel = Add(this, new Button { Name = "btnCancel", Height = 30, Enabled = false }, 357, bottom, 335);
            progressBar = Add(this, new ProgressBar { Name = "progressBar" }, 12, bottom + 40, 680);
            lblStatus = Add(this, new Label { Name = "lblStatus" }, 12, bottom + 70, 680);

            btnBrowseInput.Click += (s, e) =>
            {
                using (var dlg = new OpenFileDialog())
                    if (dlg.ShowDialog(this) == DialogResult.OK) txtInput.Text = dlg.FileName;
            };
            btnBrowseOutput.Click += (s, e) =>
            {
                using (var dlg = new FolderBrowserDialog())
                    if (dlg.ShowDialog(this) == DialogResult.OK) txtOutput.Text = dlg.SelectedPath;
            };
            btnFFmpegActions.Click += (s, e) =>
            {
                using (var dlg = new OpenFileDialog())
                {
                    if (dlg.ShowDialog(this) != DialogResult.OK) return;
                    ffmpegPath = dlg.FileName;
                }
                try
                {
                    // Runs the chosen file with -version and shows the first line of its output.
                    // ffmpegPath keeps the chosen file even when this run fails, so later
                    // conversions use it.
                    using (var p = Process.Start(new ProcessStartInfo(ffmpegPath, "-version") { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true }))
                        lblStatus.Text = p.StandardOutput.ReadLine();
                }
                catch (Exception ex)
                {
                    lblStatus.Text = Localization.L("statusError") + " " + ex.Message;
                }
            };
            btnConvert.Click += (s, e) => StartConversion();
            btnCancel.Click += (s, e) =>
            {
                // The field is cleared before killing so the callbacks of ReadProgress, which
                // compare ffmpeg with their own process, skip the progress and end messages of
                // this run.
                var p = ffmpeg;
                ffmpeg = null;
                if (p == null) return;
                // Kill throws InvalidOperationException when the process has already exited, which
                // can happen between the click and this line; the partial output file is deleted
                // afterwards.
                try { p.Kill(); p.WaitForExit(); } catch (InvalidOperationException) { }
                File.Delete(outputFile);
                SetRunning(false);
                lblStatus.Text = Localization.L("lblStatus");
            };
            ApplyTexts();
        }

        /// <summary>
        /// Sets only position and width; height comes from the object initializer or the control's
        /// default. Returning the same control lets the caller store it in a readonly field in one
        /// line.
        /// </summary>
        private static T Add<T>(Control parent, T control, int left, int top, int width) where T : Control
        {
            control.Left = left;
            control.Top = top;
            control.Width = width;
            parent.Controls.Add(control);
            return control;
        }

        // A button that opens a menu of the five ratios; choosing one calls choose with its index.
        private void RatioMenu(string prefix, Button button, Action<int> choose)
        {
            var menu = new ContextMenuStrip();
            for (int i = 0; i < ratioNames.Length; i++)
            {
                // A for loop variable is shared by all iterations, so without this copy every
                // handler would see 5 and index past the ratio arrays.
                int index = i;
                // Names such as "menuAspectStd" are both the Localization key and what UpdateFrame
                // matches to set the check mark.
                var item = new ToolStripMenuItem { Name = prefix + ratioNames[i] };
                item.Click += (s, e) => { choose(index); UpdateFrame(); };
                menuItems.Add(item);
                menu.Items.Add(item);
            }
            button.ContextMenuStrip = menu;
            button.Click += (s, e) => menu.Show(button, 0, button.Height);
        }

        /// <summary>
        /// Sets every text of the window in the current language.
        /// </summary>
        private void ApplyTexts()
        {
            var controls = new List<Control> { this };
            // The list grows while it is walked by index, so it ends up holding every nested
            // control, including the hidden panel's children.
            for (int i = 0; i < controls.Count; i++) controls.AddRange(controls[i].Controls.Cast<Control>());
            foreach (var c in controls)
            {
                string text = Localization.L(c.Name);
                // Localization.L gives back the key when it has no text, so a control whose name
                // has no entry keeps the text it already shows.
                if (text != c.Name) c.Text = text;
            }
            foreach (var item in menuItems) item.Text = Localization.L(item.Name);
            foreach (ToolStripMenuItem item in menuLanguageTitle.DropDownItems) item.Checked = item.Name == Localization.CurrentLang;
            // Runs last so the ratio buttons and lblScaleOut end with the chosen ratio and the
            // current frame size rather than bare translations.
            UpdateFrame();
        }

        // The output frame: the scale is its height, the aspect ratio gives its even width.
        private Size FrameSize()
        {
            int height = (int)numScale.Value;
            // The width is rounded to an even number of pixels. For 720 at 16:9: 720*16/9/2 = 640,
            // giving 1280. For 720 at 9:16: 202.5 rounds to even as 202, giving 404. For 480 at
            // 4:3 the width is 640.
            return new Size((int)Math.Round(height * ratios[aspect, 0] / (double)ratios[aspect, 1] / 2) * 2, height);
        }

        private void UpdateFrame()
        {
            foreach (var item in menuItems)
                item.Checked = item.Name == "menuAspect" + ratioNames[aspect] || item.Name == "menuWarp" + ratioNames[warp];
            btnAspect.Text = Localization.L("menuAspect" + ratioNames[aspect]);
            btnWarp.Text = Localization.L("menuWarp" + ratioNames[warp]);
            Size frame = FrameSize();
            lblScaleOut.Text = Localization.L("lblScaleOut") + " " + frame.Width + "x" + frame.Height;
        }

        /// <summary>
        /// The ffmpeg arguments, built from the settings in one place.
        /// </summary>
        private string BuildArguments(string input, string output)
        {
            bool x265 = cmbCodec.SelectedIndex == 1;
            Size frame = FrameSize();
            // With auto aspect off, the picture is first stretched to the warp ratio at its own
            // height. For example, ih 360 at 9:16 gives trunc(360*9/16/2)*2 = 202. setsar=1 then
            // makes the pixels square so the stretch is kept.
            string filter = chkWarpAR.Checked ? "" : string.Format("scale=trunc(ih*{0}/{1}/2)*2:ih,setsar=1,", ratios[warp, 0], ratios[warp, 1]);
            // Scales the picture to fit inside the frame without cropping and keeps it even, then
            // pads it centred to the exact frame size. A picture whose ratio differs from the
            // frame gets black bars.
            filter += string.Format("scale={0}:{1}:force_original_aspect_ratio=decrease:force_divisible_by=2,pad={0}:{1}:(ow-iw)/2:(oh-ih)/2,setsar=1", frame.Width, frame.Height);
            // The alternative profile gives main10 or high10 for either codec. Otherwise libx265
            // gets no profile option, and libx264 uses the profile chosen in the list.
            string profile = chkAltProfile.Checked ? (x265 ? "main10" : "high10") : x265 ? null : (string)cmbProfile.SelectedItem;
            // Takes the first video stream, and audio and subtitles only if present; subtitles are
            // converted to mov_text, the text format MP4 holds. GPU encoders get no -preset. The
            // 10-bit pixel format goes with the alternative profile.
            return "-y -i \"" + input + "\" -map 0:v:0 -map 0:a?" + (chkKeepSubs.Checked ? " -map 0:s? -c:s mov_text" : "")
                + " -c:v " + (chkGPU.Checked ? (x265 ? "hevc_nvenc" : "h264_nvenc") : cmbCodec.SelectedItem + " -preset " + cmbPreset.SelectedItem)
                + (profile == null ? "" : " -profile:v " + profile)
                + " -pix_fmt " + (chkAltProfile.Checked ? "yuv420p10le" : "yuv420p")
                + " -vf " + filter + " -c:a aac \"" + output + "\"";
        }

        private void SetRunning(bool running)
        {
            btnConvert.Enabled = !running;
            btnCancel.Enabled = running;
        }

        private void StartConversion()
        {
            // A missing or empty path stops here with a message and starts nothing.
            string input = txtInput.Text.Trim();
            if (!File.Exists(input))
            {
                lblStatus.Text = Localization.L("msgNoInput");
                return;
            }
            // With no output folder given, the output goes next to the input, for example
            // "clip.mp4" becomes "clip_GC.mp4".
            string folder = txtOutput.Text.Trim() == "" ? Path.GetDirectoryName(Path.GetFullPath(input)) : txtOutput.Text.Trim();
            outputFile = Path.Combine(folder, Path.GetFileNameWithoutExtension(input) + "_GC.mp4");
            // Only standard error is redirected, because FFmpeg writes its messages and progress
            // there; ReadProgress drains it until the stream ends.
            var p = new Process
            {
                StartInfo = new ProcessStartInfo(ffmpegPath, BuildArguments(input, outputFile)) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true }
            };
            try
            {
                // If the executable cannot be started, the error is shown and the buttons and
                // field stay as they were.
                p.Start();
            }
            catch (Exception ex)
            {
                lblStatus.Text = Localization.L("statusError") + " " + ex.Message;
                return;
            }
            // State changes only after a successful start, so Cancel always finds a started
            // process.
            ffmpeg = p;
            progressBar.Value = 0;
            SetRunning(true);
            // A background thread does not keep the application alive when the window closes; it
            // reaches the UI only through BeginInvoke.
            new Thread(() => ReadProgress(p)) { IsBackground = true }.Start();
        }

        // Reads ffmpeg's standard error until it ends; its Duration and time= values give the
        // percentage. ReadLine also ends a line at the carriage returns of ffmpeg's progress.
        private void ReadProgress(Process p)
        {
            double duration = 0;
            // last keeps the final non-empty line, which is shown as the reason when FFmpeg fails.
            string line, last = "";
            while ((line = p.StandardError.ReadLine()) != null)
            {
                if (line.Trim() != "") last = line.Trim();
                var m = Regex.Match(line, @"(Duration: |time=)(\d+):(\d+):(\d+(\.\d+)?)");
                if (!m.Success) continue;
                // For example, "Duration: 00:01:00.00" sets duration to 60, then
                // "time=00:00:15.00" gives 15*100/60 = 25%. Time values seen before any duration
                // are ignored, and the result is capped at 100.
                double seconds = int.Parse(m.Groups[2].Value) * 3600 + int.Parse(m.Groups[3].Value) * 60 + double.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture);
                if (m.Groups[1].Value != "time=") duration = seconds;
                else if (duration > 0)
                {
                    int percent = (int)Math.Min(100, seconds * 100 / duration);
                    BeginInvoke((Action)(() =>
                    {
                        // Runs on the UI thread; it drops progress from a run that was cancelled
                        // or replaced.
                        if (ffmpeg != p) return;
                        progressBar.Value = percent;
                        lblStatus.Text = percent + "%";
                    }));
                }
            }
            // The stream has ended; waiting makes ExitCode readable in the callback.
            p.WaitForExit();
            BeginInvoke((Action)(() =>
            {
                // A cancelled conversion has already been cleaned up.
                if (ffmpeg != p) return;
                ffmpeg = null;
                SetRunning(false);
                // Exit code 0 shows the output path; anything else shows FFmpeg's last message.
                lblStatus.Text = p.ExitCode == 0 ? Localization.L("statusDone") + " " + outputFile : Localization.L("statusError") + " " + last;
            }));
        }
    }
}
