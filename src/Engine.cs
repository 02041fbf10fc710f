/*
 * Runs repair and reinstall steps for FiveM, Steam and Rockstar Games Launcher on a background
 * thread, and reports everything as Msg objects in a concurrent queue rather than calling any UI.
 * Start takes a list of step names, and Step sends each one to a method that kills processes,
 * edits the registry or config files, runs Windows tools, deletes folders or downloads installers.
 * Env.Dry, Env.Box and Env.Test gate the side effects: Dry logs what would happen, Box also skips
 * system-wide actions through SysSkip and replaces a download with a Net.Head status check, and
 * Test skips launching installers and uninstallers. Busy allows one step run or check pass at a
 * time; Start or StartChecks sets it and the worker thread clears it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.Win32;

namespace TellaLio
{
    public class Engine
    {
        /// <summary>
        /// This is the engine's only output channel. Log lines, download percentages, step states
        /// and completion markers are all enqueued here from the worker thread, so the queue must
        /// stay thread-safe.
        /// </summary>
        public readonly ConcurrentQueue<Msg> Q = new ConcurrentQueue<Msg>();
        /// <summary>
        /// Marked volatile so the worker thread's final write of false is seen by the thread that
        /// calls Start or StartChecks next.
        /// </summary>
        public volatile bool Busy;
        private readonly Paths P = Paths.Make();
        /// <summary>
        /// Holds the folder that installers are downloaded into. It is fixed once in the
        /// constructor.
        /// </summary>
        private string DL;

        public Engine()
        {
            // Without Env.Box, installers go to a fixed subfolder of the user temp folder. With
            // it, they go to a "download" folder under that path, so sandbox runs do not share
            // files with real runs.
            DL = string.IsNullOrEmpty(Env.Box) ? Path.Combine(Path.GetTempPath(), "ms_fivem_setup") : Path.Combine(Env.Box, "download");
            // ServicePointManager is process-wide, so this forces TLS 1.2 for every later
            // HttpWebRequest in Fetch. A platform that rejects the setting is ignored, and the
            // default protocol is kept.
            try { ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; } catch { }
        }

        // --- log/progress ---
        private void Log(string t, string k) { Q.Enqueue(new Msg("log", k, t, null)); }
        /// <summary>
        /// Short form that tags the message with the default kind "i". Other callers pass "dim",
        /// "warn" or "bad".
        /// </summary>
        private void Log(string t) { Log(t, "i"); }

        /// <summary>
        /// Guard used before any machine-wide action. It returns true, meaning skip, after logging
        /// the description under either the dry-run or the sandbox prefix, so callers just return
        /// success.
        /// </summary>
        private bool SysSkip(string desc)
        {
            if (Env.Dry) { Log("[ทดสอบ] " + desc, "dim"); return true; }
            if (!string.IsNullOrEmpty(Env.Box)) { Log("[sandbox ข้าม] " + desc, "dim"); return true; }
            return false;
        }

        // --- process kill ---
        private static string ProcPath(Process p)
        {
            // MainModule throws for processes this one cannot inspect, for example elevated or
            // already exited ones. Null here makes path-based matches fail instead of aborting the
            // scan.
            try { return p.MainModule.FileName; } catch { return null; }
        }

        /// <summary>
        /// Tests every running process against the match predicate, kills each hit and waits up to
        /// 5 seconds for it to exit. Access errors on one process are swallowed so the scan
        /// continues, and each Process handle is disposed in finally whether or not it matched.
        /// </summary>
        private void KillWhere(string desc, Func<Process, bool> match)
        {
            if (SysSkip("ปิดโปรแกรม " + desc)) return;
            int n = 0;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (match(p)) { p.Kill(); p.WaitForExit(5000); n++; }
                }
                catch { }
                finally { p.Dispose(); }
            }
            // The count is logged only when something was killed, so a step with nothing running
            // stays quiet.
            if (n > 0) Log("  ปิด " + desc + " แล้ว (" + n + ")", "dim");
        }

        /// <summary>
        /// A name ending in "*" is a case-insensitive prefix match. Any other name must equal
        /// ProcessName exactly, ignoring case. For example, "FiveM*" matches
        /// "FiveM_b2944_GTAProcess" but "steam" does not match "steamwebhelper".
        /// </summary>
        private static bool NameIs(Process p, params string[] names)
        {
            string n = p.ProcessName;
            foreach (string name in names)
                if (name.EndsWith("*")) { if (n.StartsWith(name.TrimEnd('*'), StringComparison.OrdinalIgnoreCase)) return true; }
                else if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        private void KillFiveM() { KillWhere("FiveM", p => NameIs(p, "FiveM*", "CitizenFX*")); }
        private void KillSteam() { KillWhere("Steam", p => NameIs(p, "steam", "steamwebhelper", "steamservice")); }
        private void KillRockstar()
        {
            KillWhere("Rockstar", delegate(Process p) {
                // These names are specific enough to kill on name alone.
                if (NameIs(p, "RockstarService", "SocialClubHelper", "LauncherPatcher", "GTA5", "PlayGTAV", "RockstarErrorHandler")) return true;
                // "Launcher" is a generic process name, so it is killed only when its executable
                // path runs through a "\Rockstar Games\" folder. When ProcPath returns null, the
                // process is left alone.
                if (!NameIs(p, "Launcher")) return false;
                string fn = ProcPath(p);
                return fn != null && fn.IndexOf(@"\Rockstar Games\", StringComparison.OrdinalIgnoreCase) >= 0;
            });
        }

        /// <summary>
        /// Starts a hidden console tool, drains and discards its stdout and stderr, and returns its
        /// exit code. A start failure or any exception is logged as a warning and returns -1, which
        /// callers such as the w32tm resync loop treat as failure.
        /// </summary>
        private int RunCmd(string exe, string args)
        {
            try
            {
                var psi = new ProcessStartInfo(exe, args) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process p = Process.Start(psi))
                {
                    p.StandardOutput.ReadToEnd(); p.StandardError.ReadToEnd();
                    p.WaitForExit(60000);
                    return p.ExitCode;
                }
            }
            catch (Exception e) { Log("  ! " + e.Message, "warn"); return -1; }
        }

        /// <summary>
        /// Scans the whole tree for GTA5.exe and returns true at the first hit. Wipe uses this to
        /// refuse to delete any folder that contains the game.
        /// </summary>
        private static bool HasGame(string dir)
        {
            // A search that stops on a folder it cannot read may have missed the game, so it counts
            // as finding it.
            try { foreach (string f in Directory.EnumerateFiles(dir, "GTA5.exe", SearchOption.AllDirectories)) return true; }
            catch { return true; }
            return false;
        }

        /// <summary>
        /// Depth-first walk that yields files lazily with an explicit stack, so deep trees cannot
        /// overflow the call stack. A folder that cannot be listed yields nothing, and the walk
        /// moves on.
        /// </summary>
        private static IEnumerable<string> SafeFiles(string dir)
        {
            var stack = new Stack<string>();
            stack.Push(dir);
            while (stack.Count > 0)
            {
                string d = stack.Pop();
                string[] files = new string[0], subs = new string[0];
                try { files = Directory.GetFiles(d); } catch { }
                try { subs = Directory.GetDirectories(d); } catch { }
                foreach (string f in files) yield return f;
                foreach (string s in subs)
                {
                    // A junction or symlink directory is not followed. Directory.Delete without
                    // recursion removes only the link, so files behind it elsewhere are never
                    // touched by the later deletes. If the attribute read fails, that subfolder is
                    // skipped entirely.
                    try { if ((File.GetAttributes(s) & FileAttributes.ReparsePoint) != 0) { Directory.Delete(s, false); continue; } }
                    catch { continue; }
                    stack.Push(s);
                }
            }
        }

        /// <summary>
        /// Deletes all reachable files first (clearing read-only and similar attributes), then
        /// empty folders, then the root. Each delete swallows its own error, so locked files leave
        /// a partial tree, which Wipe detects afterwards.
        /// </summary>
        private static void DeleteTree(string dir)
        {
            foreach (string f in SafeFiles(dir))
                try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); } catch { }
            // Sorting by path length, longest first, makes children come before their parents. For
            // example, "A\B\C" (5 chars) is removed before "A\B" (3), so each non-recursive
            // Directory.Delete finds its folder already empty.
            var dirs = SafeDirs(dir).OrderByDescending(d => d.Length).ToList();
            foreach (string d in dirs)
                try { File.SetAttributes(d, FileAttributes.Normal); Directory.Delete(d, false); } catch { }
            try { File.SetAttributes(dir, FileAttributes.Normal); Directory.Delete(dir, false); } catch { }
        }

        /// <summary>
        /// Collects every subfolder below dir, including reparse points, but descends only into
        /// real folders. Any reparse points still present then get a non-recursive delete in
        /// DeleteTree.
        /// </summary>
        private static IEnumerable<string> SafeDirs(string dir)
        {
            var list = new List<string>();
            var stack = new Stack<string>();
            stack.Push(dir);
            while (stack.Count > 0)
            {
                string d = stack.Pop();
                string[] subs = new string[0];
                try { subs = Directory.GetDirectories(d); } catch { }
                foreach (string s in subs)
                {
                    list.Add(s);
                    try { if ((File.GetAttributes(s) & FileAttributes.ReparsePoint) == 0) stack.Push(s); } catch { }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true when the path is gone, never existed, or was deliberately skipped. Only a
        /// path that still exists after two delete attempts returns false, and WipeFiveM and
        /// WipeRockstar use that to report failure.
        /// </summary>
        private bool Wipe(string path)
        {
            if (string.IsNullOrEmpty(path)) return true;
            // Any path naming the game folder is refused before anything touches the disk,
            // whichever wipe target list produced it.
            if (path.IndexOf("Grand Theft Auto V", StringComparison.OrdinalIgnoreCase) >= 0 ||
                path.IndexOf("GTAV", StringComparison.OrdinalIgnoreCase) >= 0)
            { Log("  ข้าม (ตัวเกม): " + path, "warn"); return true; }
            bool isDir = Directory.Exists(path), isFile = File.Exists(path);
            if (!isDir && !isFile) return true;
            if (isDir && HasGame(path)) { Log("  ข้าม (เจอไฟล์ตัวเกม GTA5.exe ข้างใน): " + path, "warn"); return true; }
            if (Env.Dry) { Log("[ทดสอบ] ลบ " + path, "dim"); return true; }
            Log("  ลบ " + path, "dim");
            // Two attempts 1.5 seconds apart give just-killed processes time to release file
            // handles before the path counts as stuck.
            for (int i = 0; i < 2; i++)
            {
                if (isDir) DeleteTree(path);
                else { try { File.SetAttributes(path, FileAttributes.Normal); File.Delete(path); } catch { } }
                if (!Directory.Exists(path) && !File.Exists(path)) return true;
                Thread.Sleep(1500);
            }
            Log("  ลบไม่หมด (มีไฟล์เปิดค้าง): " + path, "bad");
            return false;
        }

        /// <summary>
        /// Finds FiveM installs outside the default location by reading the Desktop and Start menu
        /// FiveM shortcuts. The target's folder is accepted only if its name contains "FiveM" and
        /// it holds a "FiveM Application Data" subfolder. Duplicates from the two shortcuts are
        /// dropped.
        /// </summary>
        private List<string> CustomFiveMDirs()
        {
            var dirs = new List<string>();
            string[] links = { Path.Combine(P.Desk, "FiveM.lnk"), Path.Combine(P.Start, "FiveM.lnk") };
            foreach (string lnk in links)
            {
                string exe = Shortcut.Target(lnk);
                if (string.IsNullOrEmpty(exe)) continue;
                string d = Path.GetDirectoryName(exe);
                // The length check rejects drive roots. For example, "C:\" is 3 characters, so a
                // shortcut pointing at C:\FiveM.exe can never make a whole drive a wipe target.
                if (string.IsNullOrEmpty(d) || d.Length < 4) continue;
                if (Path.GetFileName(d).IndexOf("FiveM", StringComparison.OrdinalIgnoreCase) < 0) continue;
                if (!Directory.Exists(Path.Combine(d, "FiveM Application Data"))) continue;
                if (!dirs.Contains(d)) dirs.Add(d);
            }
            return dirs;
        }

        // --- downloads ---
        private bool Fetch(string url, string outFile)
        {
            // In dry-run mode nothing is requested and the download counts as successful.
            if (Env.Dry) { Log("[ทดสอบ] โหลด " + url, "dim"); return true; }
            if (!string.IsNullOrEmpty(Env.Box))
            {
                // In sandbox mode no file is written. Success is only whether Net.Head reports
                // status 200 within 15 seconds.
                int code = Net.Head(url, 15000);
                Log("  [sandbox] เช็กลิงก์ " + url + " -> " + code, "dim");
                return code == 200;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outFile));
                // Any older file is removed first, so a failed request cannot leave a previous
                // download posing as the new one.
                if (File.Exists(outFile)) File.Delete(outFile);
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "GalraNexFix/1.0";
                req.Timeout = 30000; req.ReadWriteTimeout = 60000;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var src = resp.GetResponseStream())
                using (var dst = File.Create(outFile))
                {
                    // ContentLength is -1 when the server omits it. In that case total is not
                    // positive, and no progress messages are sent.
                    long total = resp.ContentLength, done = 0;
                    int lastPct = -1;
                    byte[] buf = new byte[81920];
                    int n;
                    while ((n = src.Read(buf, 0, buf.Length)) > 0)
                    {
                        dst.Write(buf, 0, n);
                        done += n;
                        if (total > 0)
                        {
                            int pct = (int)(done * 100 / total);
                            // Progress is posted once per 10 % band. With lastPct -1, integer
                            // division gives -1/10 = 0, so 0–9 % post nothing. Reaching 10 % gives
                            // 1 ≠ 0 and posts "10%", and the next post comes at 20 %.
                            if (pct / 10 != lastPct / 10) { lastPct = pct; Q.Enqueue(new Msg("status", "โหลดแล้ว " + pct + "%")); }
                        }
                    }
                }
                // A file under 100,000 bytes counts as failed, since an error page or truncated
                // body would otherwise pass as a finished installer.
                return new FileInfo(outFile).Length >= 100000;
            }
            catch (Exception e) { Log("  ! โหลดไม่สำเร็จ: " + e.Message, "warn"); return false; }
        }

        private void OpenUrl(string url)
        {
            if (SysSkip("เปิดเว็บ " + url)) return;
            // Handing the quoted URL to explorer.exe opens it with the user's default handler.
            // Failures are silent.
            try { Process.Start("explorer.exe", "\"" + url + "\""); } catch { }
        }

        public void OpenUrlNow(string url) { OpenUrl(url); }

        // --- steps ---
        private bool Step(string name)
        {
            // Maps each step name from the caller's list to its action. The return value becomes
            // the step's "ok" or "fail" state in Start. Close and DNS steps always report success,
            // even if nothing was running.
            switch (name)
            {
                case "CloseAll": KillFiveM(); KillSteam(); KillRockstar(); Log("  ปิดครบแล้ว ต่อไปเปิด Steam กับ Rockstar Launcher แล้วล็อกอินให้เรียบร้อย"); return true;
                case "CloseFiveM": KillFiveM(); Log("  ปิด FiveM แล้ว เปิด FiveM ใหม่ได้เลย"); return true;
                case "CloseRockstar": KillRockstar(); Log("  ปิด Rockstar แล้ว เปิด Rockstar Games Launcher ใหม่แล้วล็อกอิน"); return true;
                case "OpenSteam": return OpenSteam();
                case "Time": return StepTime();
                // The exit code of ipconfig is ignored, so this step cannot fail.
                case "Dns": if (!SysSkip("ล้าง DNS")) RunCmd("ipconfig.exe", "/flushdns"); return true;
                case "FixRunAs": return FixRunAs();
                // "ChannelLatest" writes the value "canary" and "ChannelRelease" writes
                // "production" into CitizenFX.ini.
                case "ChannelLatest": return SetChannel("canary");
                case "ChannelRelease": return SetChannel("production");
                case "UninstallRockstar": return UninstallRockstar();
                case "WipeFiveM": return WipeFiveM();
                case "WipeRockstar": return WipeRockstar();
                case "InstallRockstar": return InstallRockstar();
                case "InstallFiveM": return InstallFiveM();
                default: Log("  ไม่รู้จักขั้น " + name, "bad"); return false;
            }
        }

        private bool OpenSteam()
        {
            if (SysSkip("เปิด Steam")) return true;
            // The one-second pause runs before the check. It gives a Steam process killed by an
            // earlier CloseAll step time to exit, so it is not mistaken for a live one.
            Thread.Sleep(1000);
            // HasExited can throw for inaccessible processes, and those count as not alive.
            bool alive = Process.GetProcessesByName("steam").Any(x => { try { return !x.HasExited; } catch { return false; } });
            if (alive) { Log("  Steam เปิดอยู่แล้ว ดูให้ล็อกอินเรียบร้อย"); return true; }
            try { Process.Start("explorer.exe", "\"steam://open/main\""); Log("  กำลังเปิด Steam ล็อกอินให้เรียบร้อย"); return true; }
            catch (Exception e) { Log("  ! " + e.Message, "bad"); return false; }
        }

        /// <summary>
        /// Sets the Windows time zone, switches the time service to NTP with fixed peers, restarts
        /// it and forces a resync. The order matters: the service must be running for w32tm
        /// /config, and it is restarted afterwards so the new peers take effect before resync.
        /// </summary>
        private bool StepTime()
        {
            Log("ตั้งเขตเวลา (UTC+07:00) Bangkok + เปิดตั้งเวลาอัตโนมัติ + ซิงก์เวลา");
            if (SysSkip("tzutil / w32tm")) return true;
            RunCmd("tzutil.exe", "/s \"SE Asia Standard Time\"");
            try
            {
                using (RegistryKey k = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W32Time\Parameters", true))
                    if (k != null) k.SetValue("Type", "NTP");
            }
            catch (Exception e) { Log("  ! " + e.Message, "warn"); }
            RunCmd("sc.exe", "config w32time start= auto");
            RunCmd("net.exe", "start w32time");
            RunCmd("w32tm.exe", "/config /manualpeerlist:\"time.windows.com,0x9 time.google.com,0x9\" /syncfromflags:manual /reliable:no /update");
            RunCmd("net.exe", "stop w32time");
            RunCmd("net.exe", "start w32time");
            bool synced = false;
            // Resync is tried up to three times, each after a 2-second wait, and stops at the
            // first exit code 0. Failure only produces a warning further down.
            for (int i = 0; i < 3 && !synced; i++) { Thread.Sleep(2000); synced = RunCmd("w32tm.exe", "/resync /force") == 0; }
            // TimeZoneInfo caches the local zone at first use. Clearing it makes Local reflect the
            // tzutil change instead of the zone seen when the process started.
            TimeZoneInfo.ClearCachedData();
            string id = TimeZoneInfo.Local.Id;
            Log("  เวลาเครื่องตอนนี้: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "  เขตเวลา: " + id);
            // The step fails only when the time zone did not change; a failed time sync still
            // returns true.
            if (id != "SE Asia Standard Time") { Log("  ตั้งเขตเวลาไม่สำเร็จ ตั้งเองที่ Settings > Time & language", "bad"); return false; }
            if (!synced) Log("  ซิงก์เวลาไม่ผ่าน (เช็กเน็ต) ลองกด Sync now ที่ Settings > Time & language", "warn");
            return true;
        }

        /// <summary>
        /// Removes the RUNASADMIN compatibility flag from registry values that Checks.IsGameExe
        /// accepts, under both HKCU and HKLM. The step always returns true; errors on one hive are
        /// logged, and the other hive is still processed.
        /// </summary>
        private bool FixRunAs()
        {
            int n = 0;
            foreach (RegistryKey root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                // Sandbox runs touch only the current user's hive.
                if (!string.IsNullOrEmpty(Env.Box) && root == Registry.LocalMachine) continue;
                try
                {
                    // The key is opened writable only outside dry-run mode.
                    using (RegistryKey k = root.OpenSubKey(P.RegLayers, !Env.Dry))
                    {
                        if (k == null) continue;
                        foreach (string name in k.GetValueNames())
                        {
                            if (!Checks.IsGameExe(name)) continue;
                            string v = Convert.ToString(k.GetValue(name));
                            if (v.IndexOf("RUNASADMIN", StringComparison.OrdinalIgnoreCase) < 0) continue;
                            if (Env.Dry) { Log("[ทดสอบ] เอา Run as admin ออก: " + name, "dim"); n++; continue; }
                            // The value is a space-separated flag list. For example, "~ RUNASADMIN
                            // HIGHDPIAWARE" keeps "~ HIGHDPIAWARE", while "~ RUNASADMIN" leaves
                            // only "~", so the whole value is deleted instead.
                            string[] parts = v.Split(' ');
                            var keep = parts.Where(x => x.Length > 0 && !x.Equals("RUNASADMIN", StringComparison.OrdinalIgnoreCase)).ToList();
                            if (keep.Count == 0 || (keep.Count == 1 && keep[0] == "~")) k.DeleteValue(name, false);
                            else k.SetValue(name, string.Join(" ", keep));
                            Log("  เอา Run as admin ออกแล้ว: " + Path.GetFileName(name), "dim");
                            n++;
                        }
                    }
                }
                catch (Exception e) { Log("  ! " + e.Message, "warn"); }
            }
            if (n == 0) Log("  ไม่มีโปรแกรมที่ตั้ง Run as admin ไว้");
            return true;
        }

        /// <summary>
        /// Points FiveM at an update channel by editing CitizenFX.ini under the local app data
        /// FiveM folder. FiveM is killed first so it cannot overwrite the file on exit.
        /// </summary>
        private bool SetChannel(string ch)
        {
            string cfg = Path.Combine(P.Local, @"FiveM\FiveM.app\CitizenFX.ini");
            if (!File.Exists(cfg)) { Log("  ไม่เจอไฟล์ตั้งค่า FiveM (ยังไม่เคยเปิด FiveM) เปิด FiveM ให้เสร็จ 1 รอบก่อน", "bad"); return false; }
            KillFiveM();
            if (Env.Dry) { Log("[ทดสอบ] ตั้ง UpdateChannel=" + ch + " ใน " + cfg, "dim"); return true; }
            try
            {
                var lines = File.ReadAllLines(cfg).ToList();
                // An existing UpdateChannel line is replaced in place. Otherwise the line is
                // inserted directly after the [Game] header, and the header is added at the top if
                // the file has none.
                int i = lines.FindIndex(l => l.Trim().StartsWith("UpdateChannel=", StringComparison.OrdinalIgnoreCase));
                if (i >= 0) lines[i] = "UpdateChannel=" + ch;
                else
                {
                    int g = lines.FindIndex(l => l.Trim().Equals("[Game]", StringComparison.OrdinalIgnoreCase));
                    if (g < 0) { lines.Insert(0, "[Game]"); g = 0; }
                    lines.Insert(g + 1, "UpdateChannel=" + ch);
                }
                // The unchanged file is copied to a backup, overwriting any earlier backup, before
                // the new lines are written.
                File.Copy(cfg, cfg + ".tellalio_backup", true);
                File.WriteAllLines(cfg, lines);
                Log("  ตั้ง Update Channel เป็น " + (ch == "canary" ? "Latest (Unstable)" : "Release") + " แล้ว เปิด FiveM ใหม่ มันจะอัปเดตตัวเองก่อน");
                return true;
            }
            catch (Exception e) { Log("  ! " + e.Message, "bad"); return false; }
        }

        /// <summary>
        /// Finds uninstall entries whose display name contains "Rockstar Games" but not "Grand
        /// Theft Auto" or "GTA", in both 64- and 32-bit registry views. Each uninstaller runs one
        /// at a time, and the code waits for it to close.
        /// </summary>
        private bool UninstallRockstar()
        {
            KillRockstar();
            var found = new List<string[]>();
            foreach (RegistryView rv in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, rv))
                    using (RegistryKey root = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                    {
                        if (root == null) continue;
                        foreach (string sub in root.GetSubKeyNames())
                        {
                            using (RegistryKey k = root.OpenSubKey(sub))
                            {
                                if (k == null) continue;
                                string name = Convert.ToString(k.GetValue("DisplayName") ?? "");
                                string cmd = Convert.ToString(k.GetValue("UninstallString") ?? "");
                                if (name.IndexOf("Rockstar Games", StringComparison.OrdinalIgnoreCase) < 0) continue;
                                if (name.IndexOf("Grand Theft Auto", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                    name.IndexOf("GTA", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                                // Entries without an uninstall command are skipped. A display name
                                // already found, for example one listed in both registry views, is
                                // not run twice.
                                if (cmd.Length == 0 || found.Any(f => f[0] == name)) continue;
                                found.Add(new[] { name, cmd });
                            }
                        }
                    }
                }
                catch { }
            }
            if (found.Count == 0) { Log("  ไม่เจอโปรแกรม Rockstar ในรายการติดตั้ง (ถอนไปแล้ว หรือไม่เคยลง)"); return true; }
            foreach (string[] f in found)
            {
                // Test mode lists what would be uninstalled without launching anything.
                if (Env.Test) { Log("[ทดสอบ] ถอนติดตั้ง " + f[0] + " : " + f[1], "dim"); continue; }
                Log("  เปิดตัวถอนติดตั้ง " + f[0] + " กดยืนยันในหน้าต่างที่ขึ้นมา");
                try
                {
                    string exe, args;
                    SplitCmd(f[1], out exe, out args);
                    using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = true }))
                        if (p != null) p.WaitForExit();
                }
                catch (Exception e) { Log("  ! " + e.Message, "warn"); }
            }
            return true;
        }

        private static void SplitCmd(string cmd, out string exe, out string args)
        {
            cmd = cmd.Trim();
            if (cmd.StartsWith("\""))
            {
                int end = cmd.IndexOf('"', 1);
                exe = cmd.Substring(1, end - 1);
                args = cmd.Substring(end + 1).Trim();
            }
            else
            {
                int idx = cmd.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (idx > 0) { exe = cmd.Substring(0, idx + 4); args = cmd.Substring(idx + 4).Trim(); }
                else { exe = cmd; args = ""; }
            }
        }

        /// <summary>
        /// Kills FiveM, waits 2 seconds outside test mode so file handles close, then wipes the
        /// standard FiveM data folders plus any custom install folders found from shortcuts. Only
        /// those folder deletions decide the result; the shortcut and registry removals do not.
        /// </summary>
        private bool WipeFiveM()
        {
            KillFiveM();
            if (!Env.Test) Thread.Sleep(2000);
            bool ok = true;
            var targets = new List<string> {
                Path.Combine(P.Local, "FiveM"), Path.Combine(P.Local, "CitizenFX"),
                Path.Combine(P.Local, "DigitalEntitlements"), Path.Combine(P.Roam, "CitizenFX")
            };
            targets.AddRange(CustomFiveMDirs());
            foreach (string t in targets) if (!Wipe(t)) ok = false;
            Wipe(Path.Combine(P.Desk, "FiveM.lnk"));
            Wipe(Path.Combine(P.Start, "FiveM.lnk"));
            try
            {
                // The key is opened only to test whether it exists. It is closed before
                // DeleteSubKeyTree so the open handle does not hold it.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(P.RegCfx))
                    if (k != null)
                    {
                        k.Close();
                        if (Env.Dry) Log("[ทดสอบ] ลบ Registry HKCU\\" + P.RegCfx, "dim");
                        else { Registry.CurrentUser.DeleteSubKeyTree(P.RegCfx, false); Log("  ลบ Registry HKCU\\" + P.RegCfx, "dim"); }
                    }
            }
            catch (Exception e) { Log("  ! " + e.Message, "warn"); }
            if (!ok) Log("  รีสตาร์ทคอมแล้วกดปุ่มนี้อีกรอบ", "warn");
            return ok;
        }

        /// <summary>
        /// Kills Rockstar processes, waits 2 seconds outside test mode, then wipes the launcher and
        /// Social Club folders under Documents, local app data and both Program Files roots. Wipe
        /// itself still refuses any folder containing the game.
        /// </summary>
        private bool WipeRockstar()
        {
            KillRockstar();
            if (!Env.Test) Thread.Sleep(2000);
            bool ok = true;
            foreach (string t in new[] { Path.Combine(P.Docs, "Rockstar Games"), Path.Combine(P.Local, "Rockstar Games"),
                Path.Combine(P.PF, @"Rockstar Games\Launcher"), Path.Combine(P.PF, @"Rockstar Games\Social Club"),
                Path.Combine(P.PF86, @"Rockstar Games\Social Club") })
                if (!Wipe(t)) ok = false;
            if (!ok) Log("  ปิด Rockstar ที่ถาดไอคอนขวาล่าง หรือรีสตาร์ทคอมแล้วลองใหม่", "warn");
            return ok;
        }

        private bool InstallRockstar()
        {
            Log("กำลังโหลด Rockstar Games Launcher (1-3 นาที)");
            string f = Path.Combine(DL, "Rockstar-Games-Launcher.exe");
            // If the download fails, the launcher download page opens in the browser and the step
            // reports failure, so the user can fetch the installer by hand.
            if (!Fetch("https://gamedownloads.rockstargames.com/public/installer/Rockstar-Games-Launcher.exe", f))
            {
                Log("  โหลดเองไม่สำเร็จ เปิดเว็บให้โหลดเอง", "warn");
                OpenUrl("https://socialclub.rockstargames.com/rockstar-games-launcher");
                return false;
            }
            if (Env.Test) { Log("  [ข้าม] รันตัวติดตั้ง Rockstar", "dim"); return true; }
            Log("  เปิดตัวติดตั้งแล้ว กดติดตั้งให้เสร็จ (หน้าเลือกภาษาเลือก ENGLISH)");
            // The step blocks until the installer process exits. A null Process, possible with
            // shell execute, is treated as finished.
            try { using (Process p = Process.Start(new ProcessStartInfo(f) { UseShellExecute = true })) if (p != null) p.WaitForExit(); }
            catch (Exception e) { Log("  ! " + e.Message, "bad"); return false; }
            Log("  ติดตั้ง Rockstar เสร็จ");
            return true;
        }

        private bool InstallFiveM()
        {
            Log("กำลังโหลด FiveM (1-3 นาที)");
            KillFiveM();
            // The download goes straight to FiveM.exe in the local app data FiveM folder rather
            // than the DL folder. FiveM is killed first so that file is not locked.
            string f = Path.Combine(P.Local, @"FiveM\FiveM.exe");
            if (!Fetch("https://runtime.fivem.net/client/FiveM.exe", f))
            {
                Log("  โหลดเองไม่สำเร็จ เปิดเว็บ fivem.net ให้กด Download เอง", "warn");
                OpenUrl("https://fivem.net/");
                return false;
            }
            if (Env.Test) { Log("  [ข้าม] รันตัวติดตั้ง FiveM", "dim"); return true; }
            // Unlike InstallRockstar, this does not wait for the installer, so the step finishes
            // as soon as it is launched.
            try { Process.Start("explorer.exe", "\"" + f + "\""); }
            catch (Exception e) { Log("  ! " + e.Message, "bad"); return false; }
            Log("  เปิดตัวติดตั้ง FiveM แล้ว ทำตามหน้าจอให้เสร็จ");
            return true;
        }

        // --- runner ---
        public bool Start(IList<string> steps)
        {
            // Returns false without queuing anything while a step run or check pass is active.
            if (Busy) return false;
            Busy = true;
            // The step names are copied, so later changes to the caller's list do not affect the
            // running thread.
            var list = steps.ToList();
            new Thread(() =>
            {
                bool all = true;
                foreach (string s in list)
                {
                    // Each step posts a "run" message before it starts and "ok" or "fail" after it
                    // ends. An exception counts as failure, and later steps still run.
                    Q.Enqueue(new Msg("step", s, "run"));
                    bool ok = false;
                    try { ok = Step(s); }
                    catch (Exception e) { Log("  ! " + e.Message, "bad"); }
                    Q.Enqueue(new Msg("step", s, ok ? "ok" : "fail"));
                    if (!ok) all = false;
                }
                // Busy is cleared before the final "done" message, whose value is "1" only when
                // every step succeeded. A consumer reacting to that message can therefore start a
                // new run at once.
                Busy = false;
                Q.Enqueue(new Msg("done", all ? "1" : "0"));
            }) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Runs Checks.RunAll on a background thread under the same Busy guard as Start. Exceptions
        /// are logged, and "checkdone" is posted last, after Busy has been cleared.
        /// </summary>
        public bool StartChecks()
        {
            if (Busy) return false;
            Busy = true;
            new Thread(() =>
            {
                try { Checks.RunAll(this, P); }
                catch (Exception e) { Log("  ! " + e.Message, "bad"); }
                Busy = false;
                Q.Enqueue(new Msg("checkdone", null));
            }) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Public entry point for code outside the class to add messages to the same queue the
        /// engine uses.
        /// </summary>
        public void Post(Msg m) { Q.Enqueue(m); }
    }
}
