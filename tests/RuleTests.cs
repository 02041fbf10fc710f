/*
 * Tests for the rules beneath the jobs: crash logging and the stop without admin rights, how
 * checks follow the sandbox and when faked ids count, ini editing, the wipe's guards, and the
 * engine's rule of one run at a time. They also cover the fix-row question and the network
 * helpers, run against a local one-shot HTTP server. Two tests rerun the program as user and group
 * 65534 through setpriv, so its file access is limited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TellaLio;
using Xunit;

namespace TellaLio.Tests
{
    // The rules, branches and error paths that the jobs rest on.
    public class RuleTests
    {
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void Start_LogsACrashAsFatalAndStopsWithoutAdminRights()
        {
            // A value that is not a number makes the program throw FormatException, which is
            // logged as FATAL; the wait ends as soon as that word appears.
            string log = H.Start("", "FATAL", "TELLALIO_PROB=x");
            Assert.Contains("FATAL System.FormatException", log);

            // Run as nobody, outside test mode: the message stays up and no start line is written.
            string dir = H.Dir();
            File.Copy(H.Exe, Path.Combine(dir, "TellaLio.exe"));
            // Opens the folder to every user, so user 65534 can run the copy and write into it.
            Process.Start("chmod", "-R a+rwX " + dir).WaitForExit();
            var psi = new ProcessStartInfo("setpriv", "--reuid=65534 --regid=65534 --clear-groups mono " + Path.Combine(dir, "TellaLio.exe")) { UseShellExecute = false };
            psi.EnvironmentVariables["TMPDIR"] = psi.EnvironmentVariables["HOME"] = dir;
            using (var p = Process.Start(psi))
            {
                // Still running after 4 s means the message is still up; it is killed, and the
                // missing log file shows that no start line was written.
                Assert.False(p.WaitForExit(4000));
                p.Kill();
            }
            Assert.False(File.Exists(Path.Combine(dir, "tellalio_log.txt")));
        }

        [Fact]
        public void Checks_FollowTheMachineAndFakeWholeIdsOnlyInTestMode()
        {
            string box = H.Box();
            H.Put(box, "Local/FiveM/FiveM.exe", "x");
            H.Put(box, "ProgramFiles/Rockstar Games/Launcher/Launcher.exe", "x");
            // "fivemx" is not a whole id and is ignored, so the fivem check follows the file on
            // disk and reports "ok".
            Environment.SetEnvironmentVariable("TELLALIO_FAKE", "fivemx,rockstar");
            var ms = H.Checks();
            Assert.Equal("ok", H.Check(ms, "fivem").B);
            Assert.Equal("warn", H.Check(ms, "rockstar").B);
            // Faked results carry the "(ทดสอบ) " prefix in their text.
            Assert.StartsWith("(ทดสอบ) ", H.Check(ms, "rockstar").C);
            Assert.Equal("warn", H.Check(ms, "clock").B);
            Assert.Equal("bad", H.Check(ms, "netcfx").B);

            // With no sandbox the program is not in test mode, so the faked runas id is ignored
            // and the check reports "ok".
            Env.Box = null;
            Environment.SetEnvironmentVariable("TELLALIO_FAKE", "runas");
            ms = H.Checks();
            Assert.Equal("ok", H.Check(ms, "runas").B);
            Environment.SetEnvironmentVariable("TELLALIO_FAKE", null);
        }

        [Fact]
        public void Channel_InsertsUnderGameCreatesGameAndFailsWithoutTheIni()
        {
            string box = H.Box();
            string ini = Path.Combine(box, "Local/FiveM/FiveM.app/CitizenFX.ini");
            // With no ini the step fails and creates no file.
            Assert.Equal("fail", H.State(H.Run("ChannelLatest"), "ChannelLatest"));
            Assert.False(File.Exists(ini));
            H.Put(box, "Local/FiveM/FiveM.app/CitizenFX.ini", "[Other]" + NL + "[Game]" + NL + "A=1" + NL);
            H.Run("ChannelLatest");
            // The line goes right under [Game], before its keys, even when another section comes
            // first.
            Assert.Equal(new[] { "[Other]", "[Game]", "UpdateChannel=canary", "A=1" }, File.ReadAllLines(ini));
            File.WriteAllText(ini, "A=1" + NL);
            H.Run("ChannelRelease");
            // With no [Game] section, the section is added at the top together with the line.
            Assert.Equal(new[] { "[Game]", "UpdateChannel=production", "A=1" }, File.ReadAllLines(ini));
        }

        [Fact]
        public void Wipe_LeavesTheGameAndDoesNotFollowLinks()
        {
            string box = H.Box();
            string game = H.Put(box, "Local/CitizenFX/sub/GTA5.exe", "x");
            string outside = H.Put(H.Dir(), "keep.txt", "x");
            H.Put(box, "Local/FiveM/a.txt", "x");
            // A link inside the FiveM folder points at a folder outside the sandbox; the wipe must
            // delete the link, not what it points to.
            Process.Start("ln", "-s " + Path.GetDirectoryName(outside) + " " + Path.Combine(box, "Local/FiveM/link")).WaitForExit();
            var ms = H.Run("WipeFiveM");
            Assert.Equal("ok", H.State(ms, "WipeFiveM"));
            // The game exe under CitizenFX survives the wipe, while Local/FiveM itself is removed.
            Assert.True(File.Exists(game));
            Assert.True(File.Exists(outside));
            Assert.False(Directory.Exists(Path.Combine(box, "Local/FiveM")));

            // Run as nobody: a subfolder that cannot be searched may hold the game, so nothing goes.
            string dir = H.Dir();
            File.Copy(H.Exe, Path.Combine(dir, "TellaLio.exe"));
            string kept = H.Put(dir, "box/Local/FiveM/a.txt", "x");
            H.Put(dir, "box/Local/FiveM/locked/GTA5.exe", "x");
            Process.Start("chmod", "-R a+rwX " + dir).WaitForExit();
            // Mode 0 stops user 65534 from listing the locked folder, so even a.txt next to it
            // must stay.
            Process.Start("chmod", "0 " + Path.Combine(dir, "box/Local/FiveM/locked")).WaitForExit();
            var psi = new ProcessStartInfo("setpriv", "--reuid=65534 --regid=65534 --clear-groups mono " + Path.Combine(dir, "TellaLio.exe") + " --run=WipeFiveM") { UseShellExecute = false };
            psi.EnvironmentVariables["TMPDIR"] = psi.EnvironmentVariables["HOME"] = dir;
            psi.EnvironmentVariables["TELLALIO_SANDBOX"] = Path.Combine(dir, "box");
            psi.EnvironmentVariables["TELLALIO_EXIT_WHEN_DONE"] = "1";
            // Waits up to 60 s for the exit that TELLALIO_EXIT_WHEN_DONE asks for.
            using (var p = Process.Start(psi)) Assert.True(p.WaitForExit(60000));
            Assert.True(File.Exists(kept));

            // A sandbox whose path names the game: every target is refused.
            string named = Path.Combine(H.Box(), "GTAV");
            // Every target path inside this sandbox contains the game's folder name, so all of
            // them are refused and logged as skipped.
            Env.Box = named;
            string doc = H.Put(named, "Documents/Rockstar Games/a.txt", "x");
            ms = H.Run("WipeRockstar");
            Assert.True(File.Exists(doc));
            Assert.Contains("ข้าม (ตัวเกม)", H.Text(ms));
        }

        [Fact]
        public void Engine_RunsEveryStepReportsPartFailureAndRunsOneAtATime()
        {
            H.Real();
            var e = new Engine();
            // An unknown step name does not stop Start; while this run is going, both a second
            // Start and StartChecks are refused.
            Assert.True(e.Start(new[] { "Nope", "OpenSteam", "Dns" }));
            Assert.False(e.Start(new[] { "Dns" }));
            Assert.False(e.StartChecks());
            var ms = H.Drain(e, "done");
            // The unknown step fails, the other steps still run, and the "done" message carries
            // "0".
            Assert.Equal("fail", H.State(ms, "Nope"));
            Assert.Equal("ok", H.State(ms, "Dns"));
            Assert.Equal("0", ms.Last().A);
            // Names.Of returns an unknown id unchanged.
            Assert.Equal("Nope", Names.Of("Nope"));
            // Once the run has been drained, Start works again, and a run that fully succeeds ends
            // with "1".
            Assert.True(e.Start(new[] { "Dns" }));
            Assert.Equal("1", H.Drain(e, "done").Last().A);
        }

        [Fact]
        public void FixRowButtonRunsItsStepAndAsksBeforeInstallingFiveMOverAFolder()
        {
            using (var f = H.Form())
            {
                Environment.SetEnvironmentVariable("TELLALIO_FAKE", "tz,fivem");
                H.Click(H.Tab(f, "home"));
                H.Click(H.Button(f, "ตรวจเครื่องให้"));
                H.Until(() => H.Count(H.Log(), "CHECK ") == 1);
                // The tz row's fix button runs the Time step, then rechecks, which makes the CHECK
                // count 2.
                H.Click(H.Row(f, "tz").Fix);
                H.Until(() => H.Count(H.Log(), "CHECK ") == 2);
                Assert.Contains("เริ่ม: ตั้งเวลาไทย" + NL, H.Log());

                // An existing FiveM folder makes the install fix ask before it runs.
                Directory.CreateDirectory(Path.Combine(Env.Box, "Local/FiveM"));
                var asked = H.Answer(DialogResult.No);
                H.Click(H.Row(f, "fivem").Fix);
                Assert.Single(asked);
                // Answering No starts nothing, and the second press (answered Yes) asks again,
                // then runs and rechecks.
                Assert.DoesNotContain("เริ่ม: ลง FiveM", H.Log());
                asked = H.Answer(DialogResult.Yes);
                H.Click(H.Row(f, "fivem").Fix);
                Assert.Single(asked);
                H.Until(() => H.Count(H.Log(), "CHECK ") == 3);
                Assert.Contains("เริ่ม: ลง FiveM" + NL, H.Log());
            }
        }

        // A one-shot HTTP server on 127.0.0.1 that answers one request with the given reply.
        static string Serve(string head, int body)
        {
            // Port 0 lets the system pick a free port; the thread accepts exactly one client, then
            // stops the listener.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // The body is made of zero bytes, with its length in Content-Length, so a client can
            // measure the size of the download.
            byte[] reply = Encoding.ASCII.GetBytes(head + "Content-Length: " + body + "\r\nConnection: close\r\n\r\n").Concat(new byte[body]).ToArray();
            new Thread(() =>
            {
                using (var c = l.AcceptTcpClient())
                using (var s = c.GetStream())
                {
                    var req = new StringBuilder();
                    var buf = new byte[4096];
                    // Reads until the blank line that ends the request headers, or until the
                    // client closes.
                    while (!req.ToString().Contains("\r\n\r\n")) { int n = s.Read(buf, 0, buf.Length); if (n <= 0) break; req.Append(Encoding.ASCII.GetString(buf, 0, n)); }
                    // A HEAD request gets only the headers, since the body is cut off.
                    if (req.ToString().StartsWith("HEAD")) reply = reply.Take(reply.Length - body).ToArray();
                    s.Write(reply, 0, reply.Length);
                }
                l.Stop();
            }) { IsBackground = true }.Start();
            return "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/";
        }

        [Fact]
        public void Net_ReadsTheStatusAndDateHeaderOfAnyAnswer()
        {
            const string date = "Date: Tue, 15 Dec 2026 05:00:00 GMT\r\n";
            // Head returns the server's status code, 404 included.
            Assert.Equal(404, Net.Head(Serve("HTTP/1.1 404 Not Found\r\n", 0), 5000));
            Assert.Equal(200, Net.Head(Serve("HTTP/1.1 200 OK\r\n", 0), 5000));
            Assert.Equal(new DateTime(2026, 12, 15, 5, 0, 0, DateTimeKind.Utc), Net.ServerTime(Serve("HTTP/1.1 200 OK\r\n" + date, 0)));
            // ServerTime reads the Date header even from an error status.
            Assert.Equal(new DateTime(2026, 12, 15, 5, 0, 0, DateTimeKind.Utc), Net.ServerTime(Serve("HTTP/1.1 503 Busy\r\n" + date, 0)));
            // Binding and then stopping a listener gives a port that refuses connections: Head
            // returns -1 and ServerTime returns null.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            string none = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/";
            closed.Stop();
            Assert.Equal(-1, Net.Head(none, 5000));
            Assert.Null(Net.ServerTime(none));
        }

        [Fact]
        public void Fetch_PostsProgressPerTenthAndRefusesASmallFile()
        {
            H.Real();
            var e = new Engine();
            // Fetch is private, so it is called through reflection.
            var fetch = typeof(Engine).GetMethod("Fetch", BindingFlags.NonPublic | BindingFlags.Instance);
            string file = Path.Combine(H.Dir(), "setup.exe");
            Assert.True((bool)fetch.Invoke(e, new object[] { Serve("HTTP/1.1 200 OK\r\n", 1000000), file }));
            var pcts = new List<int>();
            Msg m;
            while (e.Q.TryDequeue(out m)) if (m.Kind == "status") pcts.Add(int.Parse(m.A.Split(' ')[1].TrimEnd('%')));
            Assert.Equal(100, pcts.Last());
            // One report per tenth at most: the count of distinct p/10 values equals the count of
            // reports, none is below 10, and the last is 100.
            Assert.Equal(pcts.Count, pcts.Select(p => p / 10).Distinct().Count());
            Assert.DoesNotContain(pcts, p => p < 10);
            // A 99999-byte download makes Fetch return false, yet the file is still left on disk
            // at that size.
            Assert.False((bool)fetch.Invoke(e, new object[] { Serve("HTTP/1.1 200 OK\r\n", 99999), file }));
            Assert.Equal(99999, new FileInfo(file).Length);
        }
    }
}
