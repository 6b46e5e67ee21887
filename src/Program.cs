/*
 * Entry point: asks for Basic or Full mode in a modal dialog, keeps the answer in FullMode, and
 * opens the main form only if the dialog ended with OK.
 */
using System;
using System.Windows.Forms;

namespace SolleFen
{
    static class Program
    {
        public static bool FullMode = false;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (var dlg = new ModeDialog())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    FullMode = dlg.FullMode;
                }
                else
                {
                    return; // выход если крестик
                }
            }
            Application.Run(new Form1());
        }
    }
}
