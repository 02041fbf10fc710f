/*
 * End-to-end tests, one per job, that drive the program in three ways: launching the built exe and
 * reading its log, building MainForm and clicking its controls, and running Engine steps directly
 * in a sandbox or on the real machine. They rely on H for setup and waiting, and on TELLALIO_FAKE
 * to force chosen checks to fail. Tests that write registry keys or start processes undo them in
 * finally blocks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using TellaLio;
using Xunit;

namespace TellaLio.Tests
{
    // One test for each job of JOBS.md.
    public class JobTests
    {
        /// <summary>
        /// Expected start lines end with NL, so the match stops at the end of the line, and a list
        /// with extra steps after the expected ones fails.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        [Fact]
        public void Job1_StartOpensTheWindowAndLogsTheStartLine()
        {
            string png = Path.Combine(H.Dir(), "start.png");
            // With no until text, H.Start waits for the program to exit or for 60 s to pass;
            // TELLALIO_SHOT names the screenshot file, taken after the given delay.
            string log = H.Start("", null, "TELLALIO_SHOT=" + png, "TELLALIO_SHOT_DELAY=300");
            Assert.StartsWith("==== ", log);
            Assert.Contains(" v1.0.0 ", log);
            Assert.DoesNotContain("FATAL", log);
            // Only the size is checked: a picture larger than 100 by 100 shows that a window was
            // drawn.
            using (var img = Image.FromFile(png)) Assert.True(img.Width > 100 && img.Height > 100);
        }

        [Fact]
        public void Job2_StartCardsOpenTheGuideAndTheWideButtonChecksOnce()
        {
            using (var f = H.Form())
            {
                // Cards and problem items are paired by their position in the control tree, so
                // card i must open item i's problem.
                var cards = H.All<CPicCard>(f).ToList();
                var items = H.All<CProbItem>(f).ToList();
                var wiz = H.All<Wizard>(f).Single();
                Assert.Equal(4, cards.Count);
                for (int i = 0; i < 4; i++)
                {
                    // Each card sits on the start page, so the test goes back to that tab before
                    // each click.
                    H.Click(H.Tab(f, "start"));
                    H.Click(cards[i]);
                    Assert.True(wiz.Visible);
                    Assert.Same(items[i].P, wiz.P);
                    // The first card opens its guide at step 1, and every other card opens at step
                    // 0.
                    Assert.Equal(i == 0 ? 1 : 0, wiz.Index);
                }
                var wide = H.Button(f, "ไม่มีภาพที่ตรง / ไม่แน่ใจ");
                H.Click(H.Tab(f, "start"));
                // The first click of the wide button starts the checks, so the tz row shows "run"
                // at once.
                H.Click(wide);
                Assert.True(H.Row(f, "tz").Visible);
                Assert.Equal("run", H.Row(f, "tz").Status);
                // A CHECK line in the log means the checks have finished; the second click must
                // then show the rows without running the checks again.
                H.Until(() => H.Log().Contains("CHECK "));
                H.Click(H.Tab(f, "start"));
                H.Click(wide);
                Assert.True(H.Row(f, "tz").Visible);
                Assert.NotEqual("run", H.Row(f, "tz").Status);
            }
        }

        [Fact]
        public void Job3_ChecksFillEveryRowTheLogAndTheStatusLine()
        {
            using (var f = H.Form())
            {
                // Set after H.Form, because Box clears TELLALIO_FAKE; the value is read when the
                // checks run.
                Environment.SetEnvironmentVariable("TELLALIO_FAKE", "runas");
                H.Click(H.Tab(f, "home"));
                H.Click(H.Button(f, "ตรวจเครื่องให้"));
                H.Until(() => H.Log().Contains("CHECK "));
                string check = H.Log();
                // Each id appears either right after "CHECK " or after a " | " separator, followed
                // by one of three results and a space.
                foreach (string id in Checks.Ids) Assert.Matches(@"(CHECK | \| )" + id + "=(ok|warn|bad) ", check);
                Assert.Contains("runas=bad (ทดสอบ)", check);
                var rows = H.All<CheckRow>(f).ToList();
                Assert.Equal(8, rows.Count);
                int bad = rows.Count(r => r.Status == "bad");
                // The status line has to quote the number of rows left "bad", counted from the
                // rows themselves.
                Assert.Equal("ตรวจเสร็จ เจอ " + bad + " ข้อที่ต้องแก้", H.Field(f, "status"));
                Assert.True(H.Row(f, "runas").Fix.Visible);
            }
        }

        [Fact]
        public void Job4_MainButtonRunsPendingFixesInOrderRechecksThenOpensTheSteamGuide()
        {
            using (var f = H.Form())
            {
                // These faked ids make the matching checks fail on the first press.
                Environment.SetEnvironmentVariable("TELLALIO_FAKE", "steam,netrs,fivem,tz,runas");
                H.Click(H.Tab(f, "home"));
                var main = H.Button(f, "ตรวจเครื่องให้");
                H.Click(main);
                H.Until(() => H.Count(H.Log(), "CHECK ") == 1);
                // The rockstar row is set bad by hand, then a second press runs the pending fixes
                // and rechecks, which makes the CHECK count 2.
                H.Row(f, "rockstar").Status = "bad";
                H.Click(main);
                H.Until(() => H.Count(H.Log(), "CHECK ") == 2);
                // The start line lists the fixes in the button's own fixed order, not in the order
                // of the faked ids.
                Assert.Contains("เริ่ม: เอา Run as admin ออก → ตั้งเวลาไทย → ล้าง DNS → ลง FiveM → เปิด Steam" + NL, H.Log());
                // Only the launcher row is left bad: the button checks again.
                foreach (var r in H.All<CheckRow>(f)) r.Status = r.Id == "rockstar" ? "bad" : "ok";
                H.Click(main);
                // The status changes to "run" as part of the click, before any engine message
                // arrives.
                Assert.Equal("run", H.Row(f, "rockstar").Status);
                H.Until(() => H.Count(H.Log(), "CHECK ") == 3);
                // With every row ok, the button opens the guide for the first problem, at step 1.
                foreach (var r in H.All<CheckRow>(f)) r.Status = "ok";
                H.Click(main);
                var wiz = H.All<Wizard>(f).Single();
                Assert.True(wiz.Visible);
                Assert.Same(H.All<CProbItem>(f).First().P, wiz.P);
                Assert.Equal(1, wiz.Index);
            }
        }

        [Fact]
        public void Job5_GuideStepsDrawAndTheirButtonsAct()
        {
            using (var f = H.Form())
            {
                var items = H.All<CProbItem>(f).ToList();
                var wiz = H.All<Wizard>(f).Single();
                Assert.Equal(5, items.Count);
                foreach (var it in items)
                {
                    H.Click(it);
                    Assert.Same(it.P, wiz.P);
                    // A guide always opens at step 0 with no Back button.
                    Assert.False(wiz.BtnPrev.Visible);
                    for (int i = 0; i < it.P.Steps.Count; i++)
                    {
                        Assert.Equal(i, wiz.Index);
                        // The action button shows only on steps that have an ActLabel; Refresh
                        // forces each step to paint.
                        Assert.Equal(it.P.Steps[i].ActLabel != null, wiz.BtnAct.Visible);
                        wiz.Refresh();
                        H.Click(wiz.BtnNext);
                    }
                    Assert.Equal(it.P.Steps.Count - 1, wiz.Index);
                    // On the last step, Next hides and Back moves one step back.
                    Assert.False(wiz.BtnNext.Visible);
                    H.Click(wiz.BtnPrev);
                    Assert.Equal(it.P.Steps.Count - 2, wiz.Index);
                }
                // Browsing the guides must never log a MOCK line.
                Assert.DoesNotContain("MOCK", H.Log());

                // act(p, step) opens item p, moves forward step times, then presses the step's
                // action button.
                Action<int, int> act = (p, step) => { H.Click(items[p]); for (int i = 0; i < step; i++) H.Click(wiz.BtnNext); H.Click(wiz.BtnAct); };
                act(3, 1);
                // Item 3's step 1 runs the Time step on its own; Done(1) waits for the end of that
                // first run.
                H.Done(1);
                Assert.Contains("เริ่ม: ตั้งเวลาไทย" + NL, H.Log());
                act(3, 4);
                // A step whose action opens a web page only logs that it was skipped, because a
                // sandbox is set.
                H.Until(() => H.Log().Contains("[sandbox ข้าม] เปิดเว็บ https://one.one.one.one/"));
                act(1, 1);
                // Item 1's step 1 starts the checks, so the tz row becomes visible.
                Assert.True(H.Row(f, "tz").Visible);
                H.Until(() => H.Log().Contains("CHECK "));
                act(1, 4);
                Assert.Same(items[0].P, wiz.P);
                // Item 1's step 4 moves the guide to item 0's problem at step 2.
                Assert.Equal(2, wiz.Index);
            }
        }

        [Fact]
        public void Job6_ToolsRunTheirStepsAfterConfirmingAndCardsShowTheirState()
        {
            using (var f = H.Form())
            {
                H.Click(H.Tab(f, "tools"));
                var main = H.Button(f, "ล้างแล้วลงใหม่ทั้งหมด");
                var asked = H.Answer(DialogResult.No);
                H.Click(main);
                // Answering No means exactly one question was asked and no run began.
                Assert.Single(asked);
                Assert.DoesNotContain("เริ่ม:", H.Log());
                H.Answer(DialogResult.Yes);
                H.Click(main);
                H.Done(1);
                // After Yes, the full wipe runs four steps in this order; Done(1) counts it as the
                // first finished run.
                Assert.Contains("เริ่ม: ตั้งเวลาไทย → ล้าง DNS → ล้าง FiveM → ลง FiveM" + NL, H.Log());
                Assert.Equal("ok", H.Card(f, "01").State);
                // Card states follow the results of their steps: card 01 ends "ok" and card 06
                // ends "fail".
                Assert.Equal("fail", H.Card(f, "06").State);
                // Turning the single toggle on adds three steps before the last one, giving seven;
                // Done(2) waits for this second run.
                H.Click(H.All<CToggle>(f).Single());
                H.Answer(DialogResult.Yes);
                H.Click(main);
                H.Done(2);
                Assert.Contains("เริ่ม: ตั้งเวลาไทย → ล้าง DNS → ล้าง FiveM → ถอนติดตั้ง Rockstar → ล้าง Rockstar → ลง Rockstar Launcher → ลง FiveM" + NL, H.Log());
                // The state is cleared first, so the "ok" read after the third run can only come
                // from this card's own run.
                H.Card(f, "02").State = "";
                H.Click(H.Card(f, "02"));
                H.Done(3);
                Assert.Equal("ok", H.Card(f, "02").State);
                var rtb = H.All<RichTextBox>(f).Single();
                int at = rtb.Text.LastIndexOf("ไม่สำเร็จ: ลง FiveM");
                // Selects the start of the last failure line; its colour must be Theme.Bad.
                rtb.Select(at, 5);
                Assert.Equal(Theme.Bad.ToArgb(), rtb.SelectionColor.ToArgb());
                // The open-log button is clicked only to show that it does not throw.
                H.Click(H.Button(f, "เปิดไฟล์ log"));
            }
        }

        [Fact]
        public void Job7a_CloseEndsTheMatchingProcesses()
        {
            // No sandbox, so the Close steps end real processes, matched by name.
            H.Real();
            var fivem = H.Spawn("FiveMProbe");
            var rockstar = H.Spawn("RockstarService");
            var other = H.Spawn("Launcher");
            try
            {
                Assert.Equal("ok", H.State(H.Run("CloseFiveM"), "CloseFiveM"));
                Assert.True(fivem.WaitForExit(5000));
                // CloseFiveM must leave the process named RockstarService running.
                Assert.False(rockstar.HasExited);
                Assert.Equal("ok", H.State(H.Run("CloseRockstar"), "CloseRockstar"));
                Assert.True(rockstar.WaitForExit(5000));
                Assert.Equal("ok", H.State(H.Run("CloseAll"), "CloseAll"));
                // CloseAll must leave alone a process whose name matches neither group.
                Assert.False(other.HasExited);
            }
            finally { foreach (var p in new[] { fivem, rockstar, other }) if (!p.HasExited) p.Kill(); }
        }

        [Fact]
        public void Job7b_OpenSteamSeesARunningSteamElseStartsIt()
        {
            H.Real();
            var none = H.Run("OpenSteam");
            // With no process named steam running, OpenSteam reports "fail" here.
            Assert.Equal("fail", H.State(none, "OpenSteam"));
            var steam = H.Spawn("steam");
            try
            {
                var ms = H.Run("OpenSteam");
                Assert.Equal("ok", H.State(ms, "OpenSteam"));
                // Once a process named steam runs, the step reports "ok" and logs that it is
                // already open instead of starting it.
                Assert.Contains("Steam เปิดอยู่แล้ว", H.Text(ms));
            }
            finally { steam.Kill(); }
        }

        [Fact]
        public void Job7c_TimeFailsWhenTheZoneDidNotChange()
        {
            H.Real();
            var ms = H.Run("Time");
            // On this machine, the real Time step reports "fail" and logs that the time zone was
            // not set.
            Assert.Equal("fail", H.State(ms, "Time"));
            Assert.Contains("ตั้งเขตเวลาไม่สำเร็จ", H.Text(ms));
        }

        [Fact]
        public void Job7d_DnsFlushIsReportedOk()
        {
            H.Real();
            var ms = H.Run("Dns");
            Assert.Equal("ok", H.State(ms, "Dns"));
            // The real Dns step reports "ok", and its log lines name ipconfig.
            Assert.Contains("ipconfig", H.Text(ms));
        }

        [Fact]
        public void Job7e_FixRunAsTakesOutOnlyRunAsAdmin()
        {
            H.Box();
            // With a sandbox set, the runas check and FixRunAs work on the Layers values under
            // this test key.
            string layers = @"Software\TellaLioSandbox\Layers";
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(layers))
                {
                    // Three cases: the flag together with another flag, the flag alone, and an exe
                    // outside the steps' targets.
                    k.SetValue(@"C:\FiveM\FiveM.exe", "~ RUNASADMIN HIGHDPIAWARE");
                    k.SetValue(@"C:\Steam\steam.exe", "~ RUNASADMIN");
                    k.SetValue(@"C:\Other\app.exe", "~ RUNASADMIN");
                }
                Assert.Equal("bad", H.Check(H.Checks(), "runas").B);
                Assert.Equal("ok", H.State(H.Run("FixRunAs"), "FixRunAs"));
                using (var k = Registry.CurrentUser.OpenSubKey(layers))
                {
                    // Only the flag is removed; a value left with nothing but "~" is deleted, and
                    // the unrelated exe keeps its flag.
                    Assert.Equal("~ HIGHDPIAWARE", k.GetValue(@"C:\FiveM\FiveM.exe"));
                    Assert.Null(k.GetValue(@"C:\Steam\steam.exe"));
                    Assert.Equal("~ RUNASADMIN", k.GetValue(@"C:\Other\app.exe"));
                }
                // After the fix, the same check reports "ok".
                Assert.Equal("ok", H.Check(H.Checks(), "runas").B);
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(@"Software\TellaLioSandbox", false); }
        }

        [Fact]
        public void Job7f_ChannelSetsUpdateChannelWithABackup()
        {
            string box = H.Box();
            // Placed where the step looks for the ini inside the sandbox.
            string ini = H.Put(box, @"Local/FiveM/FiveM.app/CitizenFX.ini", "[Game]" + NL + "UpdateChannel=production" + NL);
            Assert.Equal("ok", H.State(H.Run("ChannelLatest"), "ChannelLatest"));
            // The line is rewritten in place, and the .tellalio_backup file keeps the earlier
            // content.
            Assert.Equal(new[] { "[Game]", "UpdateChannel=canary" }, File.ReadAllLines(ini));
            Assert.Contains("UpdateChannel=production", File.ReadAllText(ini + ".tellalio_backup"));
            Assert.Equal("ok", H.State(H.Run("ChannelRelease"), "ChannelRelease"));
            // ChannelRelease writes production back into the same line.
            Assert.Equal(new[] { "[Game]", "UpdateChannel=production" }, File.ReadAllLines(ini));
        }

        [Fact]
        public void Job7g_UninstallRockstarFindsItsEntriesButNeverTheGame()
        {
            H.Box();
            string root = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            // Only the first entry should match: the second names the game, and the third is a
            // different launcher.
            var entries = new[] {
                new[] { "TellaLioTestLauncher", "Rockstar Games Launcher", "\"C:\\Rockstar Games\\Launcher\\uninstall.exe\" -uninstall" },
                new[] { "TellaLioTestGame", "Grand Theft Auto V (Rockstar Games)", "C:\\GTAV\\uninstall.exe" },
                new[] { "TellaLioTestOther", "Other Games Launcher", "C:\\Other\\uninstall.exe" } };
            try
            {
                foreach (var e in entries)
                    using (var k = Registry.LocalMachine.CreateSubKey(root + e[0])) { k.SetValue("DisplayName", e[1]); k.SetValue("UninstallString", e[2]); }
                var ms = H.Run("UninstallRockstar");
                Assert.Equal("ok", H.State(ms, "UninstallRockstar"));
                string text = H.Text(ms);
                // The launcher's uninstall command must be logged exactly once, and the other two
                // entries not at all.
                Assert.Equal(1, H.Count(text, "ถอนติดตั้ง Rockstar Games Launcher : " + entries[0][2]));
                Assert.DoesNotContain("Grand Theft Auto", text);
                Assert.DoesNotContain("Other Games", text);
            }
            finally { foreach (var e in entries) Registry.LocalMachine.DeleteSubKeyTree(root + e[0], false); }
        }

        [Fact]
        public void Job7h_WipeFiveMDeletesItsFoldersShortcutsAndRegistryKey()
        {
            string box = H.Box();
            // Folders, both shortcuts and a registry key, all of which WipeFiveM must remove.
            string[] files = { "Local/FiveM/FiveM.exe", "Local/CitizenFX/a.txt", "Local/DigitalEntitlements/b.txt",
                "Roaming/CitizenFX/c.txt", "Desktop/FiveM.lnk", "Roaming/Microsoft/Windows/Start Menu/Programs/FiveM.lnk" };
            foreach (string f in files) H.Put(box, f, "x");
            Registry.CurrentUser.CreateSubKey(@"Software\TellaLioSandbox\CitizenFX").Close();
            try
            {
                Assert.Equal("ok", H.State(H.Run("WipeFiveM"), "WipeFiveM"));
                foreach (string f in files) Assert.False(File.Exists(Path.Combine(box, f)), f);
                // The whole Local/FiveM folder must go, not only the files inside it.
                Assert.False(Directory.Exists(Path.Combine(box, "Local/FiveM")));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\TellaLioSandbox\CitizenFX"));
            }
            finally { Registry.CurrentUser.DeleteSubKeyTree(@"Software\TellaLioSandbox", false); }
        }

        [Fact]
        public void Job7i_WipeRockstarDeletesItsFolders()
        {
            string box = H.Box();
            // Files under Documents, Local and both program-file folders, all of which
            // WipeRockstar must remove.
            string[] files = { "Documents/Rockstar Games/a.txt", "Local/Rockstar Games/b.txt", "ProgramFiles/Rockstar Games/Launcher/Launcher.exe",
                "ProgramFiles/Rockstar Games/Social Club/c.dll", "ProgramFilesX86/Rockstar Games/Social Club/d.dll" };
            foreach (string f in files) H.Put(box, f, "x");
            Assert.Equal("ok", H.State(H.Run("WipeRockstar"), "WipeRockstar"));
            foreach (string f in files) Assert.False(File.Exists(Path.Combine(box, f)), f);
        }

        [Fact]
        public void Job7j_InstallFailsOfflineAndOpensTheDownloadPage()
        {
            H.Box();
            // In the sandbox both installs fail, and each one opens its download page instead.
            var ms = H.Run("InstallRockstar", "InstallFiveM");
            Assert.Equal("fail", H.State(ms, "InstallRockstar"));
            Assert.Equal("fail", H.State(ms, "InstallFiveM"));
            Assert.Contains("เปิดเว็บ https://socialclub.rockstargames.com/rockstar-games-launcher", H.Text(ms));
            Assert.Contains("เปิดเว็บ https://fivem.net/", H.Text(ms));
            // A "done" message carries "1" only when every step succeeded (see RuleTests), so a
            // failed step gives "0" here.
            Assert.Equal("0", ms.Last().A);
        }

        [Fact]
        public void Job8_RunSwitchRunsTheKnownStepsAtStart()
        {
            // A second --run replaces the first, and empty or unknown names are dropped, so the
            // run lists only Dns and never the time step.
            string log = H.Start("--run=Time --run=Dns,,Bogus", null, "TELLALIO_EXIT_WHEN_DONE=1");
            Assert.Contains("เริ่ม: ล้าง DNS" + NL, log);
            Assert.Contains("เสร็จทุกขั้น", log);
            Assert.DoesNotContain("ตั้งเวลาไทย", log);
        }

        [Fact]
        public void Job9_SwitchesDryRunAutorunScaleAndShot()
        {
            string home = H.Dir();
            string kept = H.Put(home, ".local/share/FiveM/FiveM.exe", "x");
            // An empty sandbox value turns the sandbox off, and dry run with a fake HOME makes
            // WipeFiveM only log its target under .local/share; autorun runs TELLALIO_STEPS, and
            // the program exits when they are done.
            string log = H.Start("", null, "TELLALIO_SANDBOX=", "TELLALIO_DRYRUN=1", "HOME=" + home, "TELLALIO_AUTORUN=1",
                "TELLALIO_STEPS=WipeFiveM,Dns", "TELLALIO_EXIT_WHEN_DONE=1");
            Assert.Contains("[ทดสอบ] ลบ " + Path.GetDirectoryName(kept), log);
            Assert.Contains("[ทดสอบ] ล้าง DNS", log);
            // Dry run leaves the file in place.
            Assert.True(File.Exists(kept));

            string png = Path.Combine(H.Dir(), "scaled.png");
            H.Start("", null, "TELLALIO_SCALE=0.5", "TELLALIO_PAGE=help", "TELLALIO_PROB=3", "TELLALIO_PSTEP=1",
                "TELLALIO_SHOT=" + png, "TELLALIO_SHOT_DRAW=1", "TELLALIO_SHOT_DELAY=200");
            // The screenshot of the help page's guide, drawn at scale 0.5, must come out exactly
            // 300 by 350.
            using (var img = Image.FromFile(png)) Assert.Equal(new Size(300, 350), img.Size);
        }
    }
}
