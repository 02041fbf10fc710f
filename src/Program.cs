/*
 * Startup reads the --run steps, turns on DPI awareness and visual styles, and stops with a
 * message unless Env reports admin or test mode. It then hooks crash handlers, logs a start line
 * and runs MainForm.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace TellaLio
{
    internal static class Program
    {
        public const string Version = "1.0.0";
        // Steps given with --run=step1,step2
        public static string[] RunSteps;

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        private static void Main(string[] args)
        {
            // Each --run= argument replaces any earlier one. The text after the six-character
            // prefix is split on commas with empty parts dropped, so --run=a,,b gives a and b.
            // RunSteps stays null when no such argument is given.
            foreach (string a in args) { if (a.StartsWith("--run=")) RunSteps = a.Substring(6).Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries); }
            // A failure here is ignored, and the app starts without that call.
            try { SetProcessDPIAware(); } catch { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (!Env.IsAdmin() && !Env.Test)
            {
                MessageBox.Show("ต้องเปิดแบบ Administrator โปรแกรมถึงจะแก้ให้ได้\n\nคลิกขวาที่ไฟล์ > Run as administrator", "HARBOR CREW", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Hooked after the admin check and before the form is built, so exceptions from
            // MainForm reach Fatal.
            Application.ThreadException += (s, e) => Fatal(e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Fatal(e.ExceptionObject as Exception);

            try { File.AppendAllText(Env.LogFile, "==== TaldaVo v" + Version + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Environment.OSVersion.VersionString + Environment.NewLine); } catch { }

            Application.Run(new MainForm());
        }

        /// <summary>
        /// A failed log write is ignored and the message box still shows. It shows "?" when the
        /// crash object is not an Exception.
        /// </summary>
        private static void Fatal(Exception ex)
        {
            try { File.AppendAllText(Env.LogFile, "FATAL " + ex + Environment.NewLine); } catch { }
            MessageBox.Show("โปรแกรมมีปัญหา: " + (ex == null ? "?" : ex.Message) + "\n\nส่งไฟล์นี้ให้แอดมิน:\n" + Env.LogFile, "HARBOR CREW", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
