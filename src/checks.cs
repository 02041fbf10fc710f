/*
 * Runs a fixed sequence of environment checks and reports each result through Engine.Post as a
 * "check" message that carries an id from Ids, a status and a readable detail. RunAll first posts
 * "run" for every id so all rows start pending, then evaluates the checks one after another on the
 * calling thread and posts each final status as soon as it is known. The network checks come last
 * and can each block for up to ten seconds. Set is the single route for every message, which is
 * what lets a test override turn a finished result into a failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace TellaLio
{
    public static class Checks
    {
        /// <summary>
        /// RunAll uses this array to post the pending "run" messages, so an id added here with no
        /// matching Set call in RunAll stays at "run".
        /// </summary>
        public static readonly string[] Ids =
            new string[] { "tz", "clock", "steam", "runas", "fivem", "rockstar", "netrs", "netcfx" };

        // TELLALIO_FAKE=tz,clock,... จะบังคับให้ตรวจข้อนั้น ๆ ว่าพัง (ใช้ทดสอบบน Windows เครื่องที่ปกติ)
        private static void Set(Engine e, string id, string status, string detail)
        {
            // The override list is read only when Env.Test is true; otherwise fake is empty and no
            // id can match. Wrapping in commas makes matching exact: "tz,clock" becomes
            // ",tz,clock,", which contains ",clock," but would not match an id "cl".
            string fake = Env.Test ? (Env.Get("TELLALIO_FAKE") ?? "") : "";
            if (status != "run" && ("," + fake + ",").Contains("," + id + ","))
            {
                // The "run" exemption leaves pending messages untouched, and "rockstar" is forced
                // to "warn" because that is the worst status its real check ever posts.
                status = (id == "rockstar") ? "warn" : "bad";
                detail = "(ทดสอบ) " + detail;
            }
            e.Post(new Msg("check", id, status, detail));
        }

        /// <summary>
        /// Only the file name is compared, case-insensitively. "C:\x\FiveM.exe" and "fivem_b2.exe"
        /// match, while "fivem.exe.bak" does not; a null path becomes "" and returns false.
        /// </summary>
        public static bool IsGameExe(string path)
        {
            string n = Path.GetFileName(path ?? "").ToLowerInvariant();
            return (n == "fivem.exe" || n == "steam.exe" || n.StartsWith("fivem_"));
        }

        public static void RunAll(Engine e, Paths P)
        {
            foreach (string id in Ids) Set(e, id, "run", "กำลังตรวจ...");

            TimeZoneInfo.ClearCachedData();   // กัน cache เก่า (เปลี่ยนไทยไม่รีสตาร์ท ค่านี้ยังเก่า)
            TimeZoneInfo tz = TimeZoneInfo.Local;
            // Only this exact zone id passes, so another zone with the same UTC+7 offset is still
            // reported as bad.
            if (tz.Id == "SE Asia Standard Time")
                Set(e, "tz", "ok", tz.DisplayName);
            else
                Set(e, "tz", "bad", "ตอนนี้: " + tz.DisplayName + "  ต้องเป็น (UTC+07:00) Bangkok");

            // เวลา: อ่านส่วน Date จาก HTTP HEAD (ไม่ต้องใช้ NTP) เทียบกับ UTC
            DateTime? net = Net.ServerTime("https://www.google.com/");
            // The second server is tried only when the first gives no parseable time.
            if (net == null) net = Net.ServerTime("https://cloudflare.com/");
            if (net == null)
                Set(e, "clock", "warn", "เช็กเวลาจริงไม่ได้ (เน็ตต่อเว็บไม่ได้)");
            else
            {
                // The allowed skew is 120 seconds either way. For example, 90 s posts ok with
                // "90", and 7300 s posts bad with Human giving 2 hours.
                double diff = Math.Abs((DateTime.UtcNow - net.Value).TotalSeconds);
                if (diff <= 120) Set(e, "clock", "ok", "ตรง (ห่าง " + (int)diff + " วินาที)");
                else Set(e, "clock", "bad", "เวลาเครื่องเพี้ยนไป " + Human(diff));
            }

            // Steam เปิดอยู่ + ล็อกอินค้างอยู่
            bool running = Process.GetProcessesByName("steam").Length > 0;
            // au stays 0 when the key or value is missing or the read throws, so any of those
            // cases is reported as running but not logged in.
            int au = 0;
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam\ActiveProcess"))
                    if (k != null) au = Convert.ToInt32(k.GetValue("ActiveUser", 0));
            }
            catch { }
            if (running && au != 0) Set(e, "steam", "ok", "Steam เปิดอยู่และล็อกอินแล้ว");
            else if (running) Set(e, "steam", "bad", "Steam เปิดอยู่แต่ยังไม่ล็อกอิน");
            else Set(e, "steam", "bad", "Steam ยังไม่ได้เปิด");

            // Run as administrator (ค่า RUNASADMIN ในชุด compatibility layer)
            List<string> ra = new List<string>();
            // Both hives are scanned, and a failure in one is swallowed so the other still counts.
            // Each value name is treated as a path and is kept only when IsGameExe accepts it and
            // its data contains RUNASADMIN in any case.
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                try
                {
                    using (RegistryKey k = hive.OpenSubKey(P.RegLayers))
                    {
                        if (k == null) continue;
                        foreach (string v in k.GetValueNames())
                            if (IsGameExe(v) && (Convert.ToString(k.GetValue(v)).IndexOf("RUNASADMIN", StringComparison.OrdinalIgnoreCase) >= 0))
                                ra.Add(Path.GetFileName(v));
                    }
                }
                catch { }
            }
            // Distinct collapses identical names found in both hives, so "fivem.exe" is listed
            // once.
            if (ra.Count == 0) Set(e, "runas", "ok", "FiveM / Steam ไม่ได้ตั้ง Run as administrator");
            else Set(e, "runas", "bad", "ตั้ง Run as administrator ไว้: " + string.Join(", ", ra.Distinct()));

            // FiveM
            bool fv = File.Exists(Path.Combine(P.Local, @"FiveM\FiveM.exe"));
            // If nothing is at the default per-user location, the desktop and Start shortcuts are
            // resolved instead, and any one whose target exists is enough. Target returns null on
            // failure, so broken links are skipped.
            if (!fv)
            {
                foreach (string l in new[] { Path.Combine(P.Desk, "FiveM.lnk"), Path.Combine(P.Start, "FiveM.lnk") })
                {
                    string tgt = Shortcut.Target(l);
                    if (!string.IsNullOrEmpty(tgt) && File.Exists(tgt)) fv = true;
                }
            }
            Set(e, "fivem", fv ? "ok" : "bad", fv ? "ติดตั้งแล้ว" : "ไม่เจอ FiveM ในเครื่อง");

            // Rockstar Games Launcher (ลงที่อื่นก็เรียกได้ และไม่เป็นปัญหา แค่เตือน)
            bool rs = File.Exists(Path.Combine(P.PF, @"Rockstar Games\Launcher\Launcher.exe"));
            Set(e, "rockstar", rs ? "ok" : "warn", rs ? "ติดตั้งแล้ว" : "ไม่เจอ Rockstar Games Launcher (ลงไว้ที่อื่นก็ไม่เป็นไร)");

            // เน็ต
            int n1 = Net.Head("https://signin.rockstargames.com/", 10000);
            // Any status from 1 to 499 counts as reachable, so redirects and 4xx replies pass. A
            // 503 posts bad with "(503)", and -1 posts the time-out text.
            Set(e, "netrs", (n1 > 0 && n1 < 500) ? "ok" : "bad",
                (n1 > 0 && n1 < 500) ? "ต่อได้" : "ต่อระบบ Rockstar ไม่ได้ (" + (n1 <= 0 ? "หมดเวลา" : n1.ToString()) + ")");
            int n2 = Net.Head("https://runtime.fivem.net/client/FiveM.exe", 10000);
            Set(e, "netcfx", (n2 > 0 && n2 < 500) ? "ok" : "bad",
                (n2 > 0 && n2 < 500) ? "ต่อได้" : "ต่อระบบ FiveM ไม่ได้ (" + (n2 <= 0 ? "หมดเวลา" : n2.ToString()) + ")");
        }

        /// <summary>
        /// The value is truncated to whole units: 150 s gives 2 minutes, 7300 s gives 2 hours and
        /// 200000 s gives 2 days. Hours are used up to two days.
        /// </summary>
        private static string Human(double s)
        {
            if (s < 3600) return (int)(s / 60) + " นาที";
            if (s < 172800) return (int)(s / 3600) + " ชั่วโมง";
            return (int)(s / 86400) + " วัน";
        }
    }
}
