/*
 * Shared test helpers for three setups: a fresh temp folder as Env's sandbox, the Engine driven by
 * draining its message queue, and the built program started under mono with environment switches.
 * They also build the MainForm, find its controls by walking the control tree and click them
 * through reflection. Box (or Form, which calls it) must come first, so that Env's sandbox and log
 * file point at a new folder; Log, Until and Done then poll that log file. Every wait gives up
 * after 60 seconds, either with an exception or a failed assertion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TellaLio;
using Xunit;

// Env is static and the pages share one display, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TellaLio.Tests
{
    static class H
    {
        /// <summary>
        /// Path of the assembly that holds Engine, which is the program under test; Start and the
        /// tests that run as another user launch this file.
        /// </summary>
        public static string Exe = typeof(Engine).Assembly.Location;

        public static string Dir()
        {
            // A GUID in "N" form makes every folder unique, so no two tests share files; nothing
            // here ever deletes these folders.
            string d = Path.Combine(Path.GetTempPath(), "tellalio_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        // A fresh sandbox for Env, with the log file inside it; returns its folder.
        public static string Box()
        {
            string d = Dir();
            // Env is static, so every field is reset here; Dry is false, so steps really change
            // the files inside the sandbox.
            Env.Box = d; Env.Dry = false;
            Env.LogFile = Path.Combine(d, "log.txt");
            // Clears the faked check ids a previous test may have set, because the variable lives
            // for the whole test process.
            Environment.SetEnvironmentVariable("TELLALIO_FAKE", null);
            return d;
        }

        // Outside any sandbox or dry run: the steps change the machine for real.
        public static void Real() { Box(); Env.Box = null; }

        // A copy of sleep under the given name, as a stand-in process to end.
        public static Process Spawn(string name)
        {
            // Copying the sleep binary under the given name makes the process show up under that
            // name, and the argument keeps it alive for 60 seconds; callers kill it in a finally
            // block.
            string exe = Path.Combine(Dir(), name);
            File.Copy("/bin/sleep", exe);
            return Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
        }

        public static string Put(string dir, string rel, string text)
        {
            string f = Path.Combine(dir, rel);
            // Creates the missing parent folders first, so nested paths such as
            // "Local/FiveM/FiveM.app/CitizenFX.ini" can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, text);
            return f;
        }

        /// <summary>
        /// Returns an empty string before the log exists, so polling checks such as Contains or
        /// Count keep waiting instead of throwing.
        /// </summary>
        public static string Log() { return File.Exists(Env.LogFile) ? File.ReadAllText(Env.LogFile) : ""; }

        // --- the engine, as the pages drive it ---
        public static List<Msg> Run(params string[] steps)
        {
            var e = new Engine();
            // Start returns false while another run is still going (see RuleTests), so this
            // assertion fails at once on a run left over from earlier.
            Assert.True(e.Start(steps));
            return Drain(e, "done");
        }

        public static List<Msg> Checks()
        {
            var e = new Engine();
            Assert.True(e.StartChecks());
            return Drain(e, "checkdone");
        }

        public static List<Msg> Drain(Engine e, string last)
        {
            var all = new List<Msg>();
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < 60)
            {
                Msg m;
                // Polls every 10 ms and keeps every message in order, stopping at the first
                // message of kind last; after 60 s it throws a TimeoutException that names that
                // kind.
                if (!e.Q.TryDequeue(out m)) { Thread.Sleep(10); continue; }
                all.Add(m);
                if (m.Kind == last) return all;
            }
            throw new TimeoutException(last);
        }

        public static string Text(List<Msg> ms) { return string.Join("\n", ms.Where(m => m.Kind == "log").Select(m => m.B)); }
        /// <summary>
        /// Last keeps the latest state when a step has posted more than one; it throws
        /// InvalidOperationException when the step never reported at all.
        /// </summary>
        public static string State(List<Msg> ms, string step) { return ms.Last(m => m.Kind == "step" && m.A == step).B; }
        public static Msg Check(List<Msg> ms, string id) { return ms.Last(m => m.Kind == "check" && m.A == id); }

        // --- the built program, started as its users start it ---
        public static string Start(string args, string until, params string[] env)
        {
            string tmp = Dir();
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false };
            psi.EnvironmentVariables["TMPDIR"] = tmp;
            // A sandbox is the default, but the env pairs below are applied after it and override
            // it; Job9 passes "TELLALIO_SANDBOX=" to empty it.
            psi.EnvironmentVariables["TELLALIO_SANDBOX"] = Path.Combine(tmp, "box");
            // Splits at the first '=' only, so a value may itself contain '='; an entry without
            // '=' gives IndexOf -1, and Substring(0, -1) then throws.
            foreach (string kv in env) { int i = kv.IndexOf('='); psi.EnvironmentVariables[kv.Substring(0, i)] = kv.Substring(i + 1); }
            string log = Path.Combine(tmp, "tellalio_log.txt");
            using (var p = Process.Start(psi))
            {
                var sw = Stopwatch.StartNew();
                // Waits in 100 ms slices until the process exits, 60 s pass, or the log contains
                // until; with until null, only exit or the timeout ends the wait.
                while (!p.WaitForExit(100) && sw.Elapsed.TotalSeconds < 60)
                    if (until != null && File.Exists(log) && File.ReadAllText(log).Contains(until)) break;
                // A process still running at this point is killed, so a window that stays open
                // never outlives the test.
                if (!p.HasExited) p.Kill();
            }
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        // --- the main window, built as the program builds it ---
        public static MainForm Form()
        {
            // Box runs first so the form logs into a fresh sandbox; Show and DoEvents let the form
            // create its handles and lay itself out before tests look for controls.
            Box();
            var f = new MainForm();
            f.Show();
            Application.DoEvents();
            return f;
        }

        public static IEnumerable<T> All<T>(Control root)
        {
            foreach (Control c in root.Controls)
            {
                // Depth-first, parents before their children; the cast goes through object because
                // T has no constraint.
                if (c is T) yield return (T)(object)c;
                foreach (T t in All<T>(c)) yield return t;
            }
        }

        /// <summary>
        /// First throws when nothing matches, so a missing button fails the test at once.
        /// </summary>
        public static CButton Button(Control root, string title) { return All<CButton>(root).First(b => b.Title == title); }
        public static CButton Card(Control root, string num) { return All<CButton>(root).First(b => b.Num == num); }
        public static CTab Tab(Control root, string page) { return All<CTab>(root).First(t => t.Page == page); }
        public static CheckRow Row(Control root, string id) { return All<CheckRow>(root).First(r => r.Id == id); }

        public static void Click(Control c)
        {
            // OnClick is protected, so reflection raises the Click event as a user click would,
            // without focus or a mouse position.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
        }

        public static void Until(Func<bool> ok)
        {
            var sw = Stopwatch.StartNew();
            // Pumps pending window messages between polls so the form's handlers and timers run
            // while the test waits; it fails with "timed out" after 60 s.
            while (!ok())
            {
                Assert.True(sw.Elapsed.TotalSeconds < 60, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static int Count(string text, string part)
        {
            int n = 0;
            // The search resumes one character after each hit, so overlapping matches count: "aaa"
            // with "aa" gives 2.
            for (int i = text.IndexOf(part); i >= 0; i = text.IndexOf(part, i + 1)) n++;
            return n;
        }

        // Waits until the engine's run has ended and its last line is logged.
        public static void Done(int runs) { Until(() => Count(Log(), "เสร็จทุกขั้น") + Count(Log(), "บางขั้นไม่สำเร็จ") >= runs); }

        // Answers the next message box with r; the returned list gets its text.
        public static List<string> Answer(DialogResult r)
        {
            var asked = new List<string>();
            // A WinForms timer ticks on the UI thread, so it fires inside the modal loop of the
            // message box that the next click opens.
            var t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                // ToList copies OpenForms, because closing a form changes that collection during
                // the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        // Stops after the first box it finds, so each call answers exactly one
                        // message box.
                        t.Stop();
                        asked.Add(f.Text);
                        f.DialogResult = r;
                        f.Close();
                    }
            };
            t.Start();
            return asked;
        }

        public static string Field(MainForm f, string name)
        {
            // Reads a private field by name; Convert.ToString turns a null value into an empty
            // string, and a wrong name makes GetField return null, which throws here.
            return Convert.ToString(typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
        }
    }
}
