/*
 * Runs a borderless, DPI-scaled window with four pages (start, home, help, tools) that share one
 * form; ShowPage hides every control except those in the current page's list. Button presses hand
 * work to the Engine E, which reports back through its queue E.Q, and a 100 ms timer drains that
 * queue in Pump on the UI thread, updating check rows, step cards, the log box and the footer
 * status. Check results feed PendingFixes and UpdateHomeMain, so the home page's main button moves
 * from checking, to fixing, to checking again, to opening the help wizard. Environment values read
 * through Env set the scale, test labels, auto-runs and a screenshot-and-quit mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace TellaLio
{
    /// <summary>
    /// Every position passed to Place in this class is in the 600 × 700 logical layout; Theme.Px
    /// turns a logical value into real pixels with the scale Theme.S set in the constructor.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Logical client width and height. ClientSize is these values after Theme.Px scaling, and
        /// the vertical scale fit is worked out against HL.
        /// </summary>
        const int WL = 600;
        const int HL = 700;

        /// <summary>
        /// Runs checks and step lists. Busy locks buttons through their Locked lambdas, and Q
        /// carries the engine's messages to Pump.
        /// </summary>
        readonly Engine E = new Engine();
        /// <summary>
        /// Current page key: "start", "home", "help" or "tools". The tabs read it through
        /// CTab.Current, and OnPaint uses it to choose the page-specific painted text.
        /// </summary>
        string page = "start";
        Image logo;
        /// <summary>
        /// One list per page. A control belongs to exactly one list, because Add puts each new
        /// control into a single list, and ShowPage sets its visibility from that.
        /// </summary>
        readonly List<Control> start = new List<Control>();
        readonly List<Control> home = new List<Control>();
        readonly List<Control> help = new List<Control>();
        readonly List<Control> tools = new List<Control>();
        readonly List<CTab> tabs = new List<CTab>();
        /// <summary>
        /// Step key to its tools card. Only steps that have a card are here, so "step" messages for
        /// other keys such as "UninstallRockstar" only reach the log.
        /// </summary>
        readonly Dictionary<string, CButton> stepCards = new Dictionary<string, CButton>();
        /// <summary>
        /// Check id (the first field of a CheckDefs entry) to its row. "check" messages are matched
        /// against these keys.
        /// </summary>
        readonly Dictionary<string, CheckRow> rows = new Dictionary<string, CheckRow>();
        CButton homeMain;
        CButton toolsMain;
        CToggle toggle;
        RichTextBox rtb;
        Wizard wiz;
        readonly List<CProbItem> probItems = new List<CProbItem>();
        /// <summary>
        /// Built by MakeProblems; its order is fixed because other code opens entries by index.
        /// </summary>
        List<Problem> problems;
        string status = "พร้อมแล้ว";
        Color statusColor = Theme.Dim;
        /// <summary>
        /// Set once the first "checkdone" arrives and never cleared. Until then, both the home
        /// button and the start page's fallback button begin a check instead of fixing.
        /// </summary>
        bool checkedOnce;
        /// <summary>
        /// Set by StartSteps from its guide argument and cleared in Pump on "done", where it opens
        /// the first problem at step 1.
        /// </summary>
        bool showGuideAfter;
        /// <summary>
        /// Set by RunFix only when it is started from the home page. On "done" it is checked before
        /// showGuideAfter, so a recheck runs instead of opening the guide.
        /// </summary>
        bool recheckAfter;
        /// <summary>
        /// Advanced by the pulse timer while the wizard is visible. Its sine drives wiz.Pulse.
        /// </summary>
        float pulsePhase;

        public MainForm()
        {
            // The screen's DPI gives the starting scale, for example 144 dpi / 96 = 1.5, before
            // the override or the work-area fit.
            float dpi;
            using (var g = Graphics.FromHwnd(IntPtr.Zero)) dpi = g.DpiX;
            Theme.S = dpi / 96f;
            // TELLALIO_SCALE replaces the computed scale entirely and is parsed with the invariant
            // culture, so "1.25" reads the same on any locale. A value that does not parse throws
            // here, inside the constructor.
            string scale = Env.Get("TELLALIO_SCALE");
            if (!string.IsNullOrEmpty(scale))
                Theme.S = float.Parse(scale, CultureInfo.InvariantCulture);
            else
            {
                int workH = Screen.PrimaryScreen.WorkingArea.Height;
                // The window is HL = 700 logical px tall. It is scaled up to at least
                // 82% of the work area, then capped to fit with 16 px spare. Example at 96 dpi
                // with a 1040 px work area: 1040 × 0.82 / 700 ≈ 1.22, under the cap of 1024 / 700
                // ≈ 1.46, so S becomes 1.22. With a 680 px work area, S starts at 1 and is then
                // cut to 664 / 700 ≈ 0.95.
                Theme.S = Math.Max(Theme.S, workH * 0.82f / HL);
                if (HL * Theme.S > workH - 16) Theme.S = (workH - 16f) / HL;
            }
            // If the preferred face is not installed, Tahoma is used. The number font then falls
            // back to whatever FontName ended up as, so it can become Tahoma as well.
            var families = new InstalledFontCollection().Families.Select(f => f.Name).ToList();
            if (!families.Contains(Theme.FontName)) Theme.FontName = "Tahoma";
            if (!families.Contains(Theme.NumFont)) Theme.NumFont = Theme.FontName;
            // These Reload calls come only after Theme.S and the font names are final, so anything
            // they rebuild sees the final values.
            CButton.Reload();
            CToggle.Reload();
            CTab.Reload();
            CBarBtn.Reload();
            CheckRow.Reload();
            CProbItem.Reload();
            Wizard.Reload();
            CPicCard.Reload();

            Text = "HARBOR CITY - ตัวช่วยแก้ FiveM";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            AutoScaleMode = AutoScaleMode.None;
            // Scaling is handled by Theme.Px rather than by WinForms, which is why AutoScaleMode
            // is None.
            ClientSize = new Size(Theme.Px(WL), Theme.Px(HL));
            BackColor = Theme.Bg;
            DoubleBuffered = true;
            // With TELLALIO_SHOT_DRAW=1 the window opens far off-screen and out of the taskbar, so
            // the snapshot relies on DrawToBitmap alone. With only TELLALIO_SHOT set, the window
            // is made topmost so the screen copy is not covered by other windows.
            if (Env.Get("TELLALIO_SHOT_DRAW") == "1")
            {
                StartPosition = FormStartPosition.Manual;
                Location = new Point(-20000, -20000);
                ShowInTaskbar = false;
            }
            else if (Env.Get("TELLALIO_SHOT") != null) TopMost = true;
            try
            {
                // The resource bytes are copied into a MemoryStream that stays open, because a
                // GDI+ image needs its source stream for its whole life and the resource stream is
                // disposed when this using ends. If anything fails, logo stays null, OnPaint skips
                // it, and the default icon is kept.
                using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.png"))
                    if (s != null) logo = Image.FromStream(new MemoryStream(ReadAll(s)));
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            }
            catch { }

            // BuildHelp sets problems and wiz, which the start cards and the home logic use when
            // pressed. BuildTools creates rtb, which every AddLog call needs. ShowPage("start")
            // then hides the other three pages; without it every page's controls would show at
            // once.
            BuildBar();
            BuildHome();
            BuildHelp();
            BuildTools();
            BuildStart();
            ShowPage("start");

            // Engine messages are read only on this UI timer, so all control updates happen on the
            // UI thread.
            var pump = new System.Windows.Forms.Timer { Interval = 100 };
            pump.Tick += (s, e) => Pump();
            pump.Start();
            // The phase rises 0.12 every 50 ms, so one full sine cycle takes 2π / 0.12 ≈ 52 ticks,
            // about 2.6 s. Pulse stays in 0..1, and only the wizard's picture area is repainted.
            var pulse = new System.Windows.Forms.Timer { Interval = 50 };
            pulse.Tick += (s, e) =>
            {
                if (page != "help" || wiz == null || !wiz.Visible) return;
                pulsePhase += 0.12f;
                wiz.Pulse = (float)(0.5 + 0.5 * Math.Sin(pulsePhase));
                wiz.Invalidate(wiz.PicRect);
            };
            pulse.Start();
            // Environment-driven actions wait until the window is actually shown.
            Shown += (s, e) => OnShownHooks();
            FormClosing += (s, e) =>
            {
                // Closing while the engine is busy needs a Yes answer, except in screenshot mode
                // or when TELLALIO_EXIT_WHEN_DONE=1, where the form closes itself.
                if (E.Busy && Env.Get("TELLALIO_SHOT") == null && Env.Get("TELLALIO_EXIT_WHEN_DONE") != "1"
                    && MessageBox.Show(this, "ยังทำงานอยู่ ปิดโปรแกรมเลยไหม?", "HARBOR CITY", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    e.Cancel = true;
            };
        }

        /// <summary>
        /// Reads the stream to its end into a new byte array.
        /// </summary>
        static byte[] ReadAll(Stream s)
        {
            using (var ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// True only when the user answers Yes; closing the dialog counts as No.
        /// </summary>
        bool Ask(string msg)
        {
            return MessageBox.Show(this, msg, "HARBOR CITY", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        /// <summary>
        /// The tabs sit side by side along the 40 px title bar: 8 + 88 = 96, 96 + 96 = 192, 192 +
        /// 124 = 316. The close button ends at 555 + 44 = 599, just inside the 1 px border.
        /// </summary>
        void BuildBar()
        {
            AddTab("เริ่มที่นี่", "start", 8, 88);
            AddTab("ตรวจเครื่อง", "home", 96, 96);
            AddTab("วิธีแก้ทีละขั้น", "help", 192, 124);
            AddTab("เครื่องมือ", "tools", 316, 88);
            var x = new CBarBtn { Label = "✕", HoverBg = Theme.Hex("#5a2026"), OnPress = () => Close() };
            x.Place(555, 1, 44, 38); Controls.Add(x);
            var mn = new CBarBtn { Label = "—", HoverBg = Theme.CardHi,
                OnPress = () => WindowState = FormWindowState.Minimized };
            mn.Place(511, 1, 44, 38); Controls.Add(mn);
        }

        void AddTab(string label, string pg, int x, int w)
        {
            // The tab reads the current page lazily and switches pages through ShowPage.
            var t = new CTab{ Label = label, Page = pg, Current = () => page, Go = ShowPage };
            t.Place(x, 1, w, 38); Controls.Add(t); tabs.Add(t);
        }

        /// <summary>
        /// These fonts are static and built on the first paint, which comes after the constructor
        /// has set Theme.S and the font names.
        /// </summary>
        static Font fTitle, fSub, fBar, fLabel, fStatus;
        static Font fStart;
        /// <summary>
        /// Draws the title bar, the outer border, the header logo and titles, the footer divider at
        /// logical y 670, and the status dot and text below it. The tools and start pages each add
        /// one painted heading of their own.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (fTitle == null)
            { fTitle = Theme.F(16, FontStyle.Bold); fSub = Theme.F(9.5); fBar = Theme.F(9); fLabel = Theme.F(9, FontStyle.Bold); fStatus = Theme.F(8.5); }
            var g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var b = new SolidBrush(Theme.Bar)) g.FillRectangle(b, 0, 0, ClientSize.Width, Theme.Px(40));
            using (var pl = new Pen(Theme.Line))
            {
                g.DrawLine(pl, 0, Theme.Px(40), ClientSize.Width, Theme.Px(40));
                g.DrawRectangle(pl, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
                g.DrawLine(pl, Theme.Px(24), Theme.Px(670), ClientSize.Width - Theme.Px(24), Theme.Px(670));
            }
            Theme.Text(g, "v" + Program.Version, fBar, Theme.Mute, Theme.Px(462), Theme.Px(12));
            if (Env.Test)
                Theme.Text(g, "ทดสอบ", fBar, Theme.Warn, Theme.Px(416), Theme.Px(12));
            if (logo != null)
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(logo, Theme.Px(24), Theme.Px(54), Theme.Px(56), Theme.Px(56));
            }
            Theme.Text(g, "แก้เข้าเซิร์ฟไม่ได้", fTitle, Theme.Ink, Theme.Px(94), Theme.Px(54));
            Theme.Text(g, "Steam ไม่ขึ้น  ·  ล็อกอิน Rockstar ไม่ได้  ·  เวลาเครื่องเพี้ยน", fSub, Theme.Dim, Theme.Px(95), Theme.Px(88));
            if (page == "tools") Theme.Text(g, "ทำทีละขั้น", fLabel, Theme.Mute, Theme.Px(24), Theme.Px(240));
            if (page == "start")
            {
                if (fStart == null) fStart = Theme.F(13, FontStyle.Bold);
                Theme.Text(g, "เข้าเซิร์ฟไม่ได้? กดภาพที่เหมือนหน้าจอคุณ", fStart, Theme.Acc,
                    Theme.Px(24), Theme.Px(128));
            }
            float d = Theme.Px(8);
            // The dot shows the warning color while E.Busy, which is why Pump keeps repainting the
            // status band on every tick while work runs.
            using (var br = new SolidBrush(E.Busy ? Theme.Warn : Theme.Green))
                g.FillEllipse(br, Theme.Px(26), Theme.Px(681), d, d);
            Theme.TextIn(g, status, fStatus, statusColor, new Rectangle(Theme.Px(42), Theme.Px(678), ClientSize.Width - Theme.Px(66), Theme.Px(18)));
        }

        // repaints only the status bar band
        void RepaintStatus()
        {
            Invalidate(new Rectangle(0, Theme.Px(672), ClientSize.Width, Theme.Px(28)));
        }

        // ------------------------------------------------------------ dragging
        Point? drag;
        /// <summary>
        /// Only a press in the top 40 px of the form itself starts a drag. Presses on tabs and bar
        /// buttons go to those controls, so only the empty parts of the bar move the window.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Y < Theme.Px(40)) drag = e.Location;
            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // e is relative to the form, so moving the window by e minus the press point keeps the
            // grabbed spot under the cursor.
            if (drag != null) Location = new Point(Left + e.X - drag.Value.X, Top + e.Y - drag.Value.Y);
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e) { drag = null; base.OnMouseUp(e); }

        // ------------------------------------------------------------ pages
        void ShowPage(string pg)
        {
            // The page is stored first, because the tabs and OnPaint read it during the repaints
            // below.
            page = pg;
            // The visibility changes are grouped into one layout pass.
            SuspendLayout();
            foreach (Control c in start) c.Visible = pg == "start";
            foreach (Control c in home) c.Visible = pg == "home";
            foreach (Control c in help) c.Visible = pg == "help";
            foreach (Control c in tools) c.Visible = pg == "tools";
            ResumeLayout();
            // The tabs repaint so their highlight follows the page, and the form repaints so the
            // page-specific painted headings change.
            foreach (var t in tabs) t.Invalidate();
            Invalidate();
        }

        /// <summary>
        /// Puts a control on the form and into one page list, and returns it typed so the caller
        /// can keep configuring it.
        /// </summary>
        T Add<T>(List<Control> list, T c) where T : Control
        { Controls.Add(c); list.Add(c); return c; }

        // -------------------------------------------------------------- start
        void BuildStart()
        {
            // index 0..3 = problem opened by the card
            var cards = new[] {
                    new { Pic = "conn_failed", L = "ไม่พบ Steam", S = "ขึ้นตอนกดเข้าเซิร์ฟ · identifier-missing", P = 0, X = 24, Y = 166 },
                    new { Pic = "linked_na", L = "STEAM ID เป็น N/A ทุกใบ", S = "ขึ้นตอนกด Change Default", P = 1, X = 305, Y = 166 },
                    new { Pic = "failed",    L = "License ID Change Failed", S = "ขึ้นตอนกด SET AS DEFAULT", P = 2, X = 24, Y = 374 },
                    new { Pic = "rs_error",  L = "ล็อกอิน Rockstar ไม่ได้", S = "Sorry, we are unable to handle…", P = 3, X = 305, Y = 374 } };
            // Each loop pass gets its own s, so every card's lambda keeps its own problem index.
            // Card 0 opens its problem at step 1 and the others at step 0.
            foreach (var s in cards)
            {
                var c = Add(start, new CPicCard
                {
                    Pic = s.Pic, Label = s.L, Sub = s.S,
                    OnPress = () =>
                    {
                        OpenProblem(problems[s.P], s.P == 0 ? 1 : 0);
                    }
                });
                c.Place(s.X, s.Y, 271, 200);
            }
            // Goes to the home page, and starts a check only if none has finished yet.
            var f = Add(start, new CButton
            {
                Style = BStyle.Primary, Title = "ไม่มีภาพที่ตรง / ไม่แน่ใจ", Desc = "กดตรงนี้ ให้โปรแกรมตรวจเครื่องแล้วบอกว่าต้องแก้อะไร",
                Locked = () => E.Busy,
                OnPress = () => { ShowPage("home"); if (!checkedOnce) RunChecks(); }
            });
            f.Place(24, 588, 552, 70);
        }

        // ---------------------------------------------------------- home
        void BuildHome()
        {
            // OnPress goes through HomeMainPress, and the Title and Desc set here are later
            // rewritten by UpdateHomeMain.
            homeMain = Add(home, new CButton
            {
                Style = BStyle.Primary, Title = "ตรวจเครื่องให้",
                Desc = "กดปุ่มเดียว เช็กเวลา, Steam, FiveM, Rockstar และเน็ต ไม่ถึง 30 วินาที",
                Locked = () => E.Busy,
                OnPress = HomeMainPress
            });
            homeMain.Place(24, 124, 552, 66);
            // Rows stack 58 logical px apart from y 202. With eight entries the last row spans 608
            // to 658, above the footer line at 670.
            for (int i = 0; i < CheckDefs.Length; i++)
            {
                string[] def = CheckDefs[i];
                var row = Add(home, new CheckRow { Id = def[0], Title = def[1], FixStep = def[2] });
                row.Place(24, 202 + i * 58, 552, 50);
                // The fix button lives inside its row and uses the row's own pixel coordinates, so
                // it is sized with Theme.Px directly rather than Place. It stays hidden until a
                // "check" message makes it visible.
                var fix = new CButton { Style = BStyle.Small, Title = def[3], Locked = () => E.Busy, Visible = false };
                // def is declared inside the loop, so each button runs its own row's fix step.
                fix.OnPress = () => RunFix(new[] { def[2] });
                fix.SetBounds(row.Width - Theme.Px(108), Theme.Px(10), Theme.Px(96), Theme.Px(30));
                fix.BackColor = Theme.Card;
                row.Controls.Add(fix);
                row.Fix = fix;
                // A repeated id would replace the earlier row in this map while both stay on
                // screen. CheckDefs has no repeats.
                rows[def[0]] = row;
            }
        }

        /// <summary>
        /// Collects the fix steps of every bad row except "rockstar", removes duplicates, and puts
        /// them in the fixed order below. For example, if "tz", "clock" and "netcfx" are bad, the
        /// result is ["Time", "Dns"]. A fix step missing from the order list would be dropped.
        /// </summary>
        List<string> PendingFixes()
        {
            string[] order = { "FixRunAs", "Time", "Dns", "InstallRockstar", "InstallFiveM", "OpenSteam" };
            List<string> bad = rows.Values
                .Where(r => r.Status == "bad" && r.FixStep != null && r.Id != "rockstar")
                .Select(r => r.FixStep).Distinct().ToList();
            return order.Where(s => bad.Contains(s)).ToList();
        }

        void HomeMainPress()
        {
            // Four states: check first, then fix whatever is fixable, then check again while a row
            // that the user must fix is still bad, then, once nothing is bad, show the Steam
            // linking guide.
            if (!checkedOnce) { RunChecks(); return; }
            // UpdateHomeMain runs the same three tests, so the button's title describes what this
            // press will do.
            var pending = PendingFixes();
            if (pending.Count > 0) { RunFix(pending); return; }
            if (rows.Values.Any(r => r.Status == "bad")) { RunChecks(); return; }
            OpenProblem(problems[0], 1);
        }

        /// <summary>
        /// Does nothing while busy. Every row goes to "run" with its fix button hidden, and results
        /// then arrive through "check" messages, followed by one "checkdone".
        /// </summary>
        void RunChecks()
        {
            if (E.Busy) return;
            foreach (var r in rows.Values)
            {
                r.Status = "run";
                r.Detail = "กำลังตรวจ...";
                if (r.Fix != null) r.Fix.Visible = false;
                r.Invalidate();
            }
            SetStatus("กำลังตรวจเครื่อง...", Theme.Warn);
            E.StartChecks();
            RefreshLocks();
        }

        void RunFix(IList<string> steps)
        {
            if (E.Busy) return;
            // If the "InstallFiveM" step is requested and its folder already exists under the
            // local path, the user must confirm. Declining cancels the whole batch, not just that
            // step.
            if (steps.Contains("InstallFiveM")
                && Directory.Exists(Path.Combine(Paths.Make().Local, "FiveM"))
                && !Ask("ลง FiveM ทับของเดิม?\n\nถ้าอยากล้างให้เกลี้ยงก่อน ไปที่แท็บ เครื่องมือ > ล้าง FiveM"))
                return;
            // A recheck is queued only when the fix starts from the home page.
            recheckAfter = page == "home";
            StartSteps(steps, false);
        }

        /// <summary>
        /// Called after each "checkdone" to retitle the home button for its next state.
        /// </summary>
        void UpdateHomeMain()
        {
            if (!checkedOnce)
            {
                homeMain.Title = "ตรวจเครื่องให้";
                homeMain.Desc = "กดปุ่มเดียว เช็กเวลา, Steam, FiveM, Rockstar และเน็ต ไม่ถึง 30 วินาที";
            }
            else
            {
                var pending = PendingFixes();
                int bad = rows.Values.Count(r => r.Status == "bad");
                if (pending.Count > 0)
                {
                    // The count covers every bad row, including ones with no automatic fix, so it
                    // can be larger than the number of pending steps.
                    homeMain.Title = "แก้ให้ทั้งหมด (" + bad + " ข้อ)";
                    homeMain.Desc = "กดแล้วโปรแกรมแก้ให้เอง เสร็จแล้วจะตรวจซ้ำให้";
                }
                else if (bad > 0)
                {
                    homeMain.Title = "ตรวจใหม่อีกครั้ง";
                    homeMain.Desc = "ข้อที่เป็นสีแดงต้องทำเอง ดูวิธีที่แท็บ เจอแบบนี้ทำยังไง";
                }
                else
                {
                    homeMain.Title = "เครื่องพร้อมแล้ว ขั้นสุดท้าย: ผูก Steam";
                    homeMain.Desc = "กดดูวิธีผูก Steam กับ FiveM ทีละขั้น (มีรูป)";
                }
            }
            homeMain.Invalidate();
        }

        // ---------------------------------------------------------------- error help
        void BuildHelp()
        {
            problems = MakeProblems();
            for (int i = 0; i < problems.Count; i++)
            {
                // Current reads wiz when the item paints, so the fact that wiz is assigned later
                // in this method does no harm.
                var it = Add(help, new CProbItem
                {
                    P = problems[i], Current = () => wiz.P,
                    Pick = p => OpenProblem(p, 0)
                });
                // Items sit 64 logical px apart from y 124. Five problems end at 436, above the
                // hint label at 452.
                it.Place(24, 124 + i * 64, 170, 56);
                probItems.Add(it);
            }
            var sl = Add(help, new Label
            {
                Text = "เลือกข้อความที่ขึ้นบนจอคุณ\nแล้วกด ถัดไป ทีละขั้น",
                ForeColor = Theme.Mute, BackColor = Theme.Bg, Font = Theme.F(8.5), AutoSize = false
            });
            sl.SetBounds(Theme.Px(26), Theme.Px(452), Theme.Px(166), Theme.Px(60));
            var admin = Add(help, new CButton
            {
                Style = BStyle.Link, Title = "ยังไม่ได้? ทักแอดมิน",
                OnPress = () => E.OpenUrlNow("https://invite.example/harbor-city")
            });
            admin.Place(24, 614, 170, 40);

            // The three wizard buttons are children of wiz and use its pixel coordinates. BtnAct
            // gets its title and handler only from WizSync.
            wiz = Add(help, new Wizard());
            wiz.Place(206, 124, 370, 540);
            wiz.BtnPrev = new CButton { Style = BStyle.Small, Title = "‹  ย้อน", OnPress = () => WizGo(-1) };
            wiz.BtnNext = new CButton { Style = BStyle.Small, Title = "ถัดไป  ›", OnPress = () => WizGo(1) };
            wiz.BtnAct = new CButton { Style = BStyle.Primary, Locked = () => E.Busy };
            foreach (var b in new[] { wiz.BtnPrev, wiz.BtnNext, wiz.BtnAct })
            { b.BackColor = Theme.Panel; wiz.Controls.Add(b); }
            wiz.BtnAct.SetBounds(Theme.Px(18), Theme.Px(430), wiz.Width - Theme.Px(36), Theme.Px(46));
            wiz.BtnPrev.SetBounds(Theme.Px(18), Theme.Px(488), Theme.Px(120), Theme.Px(36));
            wiz.BtnNext.SetBounds(wiz.Width - Theme.Px(138), Theme.Px(488), Theme.Px(120), Theme.Px(36));
            // Loads the first problem into the wizard without leaving the start page.
            OpenProblem(problems[0], 0, false);
        }

        void OpenProblem(Problem p, int step) { OpenProblem(p, step, true); }
        /// <summary>
        /// The step is clamped into 0..Count − 1. For example, asking for step 20 of a nine-step
        /// problem opens step 8, and −1 opens step 0.
        /// </summary>
        void OpenProblem(Problem p, int step, bool show)
        {
            wiz.P = p; wiz.Index = Math.Max(0, Math.Min(step, p.Steps.Count - 1));
            WizSync();
            foreach (var it in probItems) it.Invalidate();
            if (show) ShowPage("help");
        }

        /// <summary>
        /// Moves past either end are ignored, so the index stays in range.
        /// </summary>
        void WizGo(int d)
        {
            int i = wiz.Index + d;
            if (i < 0 || i >= wiz.P.Steps.Count) return;
            wiz.Index = i;
            WizSync();
        }

        /// <summary>
        /// The action button shows only for steps with an ActLabel, and its handler is replaced on
        /// every sync so it always runs the current step's action. Prev is hidden on the first step
        /// and Next on the last.
        /// </summary>
        void WizSync()
        {
            PStep s = wiz.P.Steps[wiz.Index];
            wiz.BtnAct.Visible = s.ActLabel != null;
            if (s.ActLabel != null)
            {
                wiz.BtnAct.Title = s.ActLabel;
                wiz.BtnAct.OnPress = s.Act;
            }
            wiz.BtnPrev.Visible = wiz.Index > 0;
            bool last = wiz.Index == wiz.P.Steps.Count - 1;
            wiz.BtnNext.Title = last ? "จบแล้ว ✓" : "ถัดไป  ›";
            wiz.BtnNext.Visible = !last;
            wiz.Invalidate(true);
        }

        /// <summary>
        /// Each problem is a list of PStep(picture key, text), optionally with With(button label,
        /// action) and Warn(extra note). The actions are closures over this form, so they run
        /// StartSteps, Ask and OpenProblem here.
        /// </summary>
        List<Problem> MakeProblems()
        {
            // One shared action used by several steps that open the launcher.
            Action openSteam = () => StartSteps(new[] { "OpenSteam" }, false);

            var a = new Problem { Title = "ไม่พบ Steam", Short = "identifier-missing" };
            a.Steps.Add(new PStep("conn_failed", "ตอนกดเข้าเซิร์ฟขึ้นหน้าแบบนี้ แปลว่าเซิร์ฟมองไม่เห็น Steam ของคุณ แก้ได้เองใน 2 นาที กด ถัดไป"));
            a.Steps.Add(new PStep("steam_auth", "ตอนกดเข้าเซิร์ฟ ถ้าขึ้นหน้าต่าง Steam Authentication ให้กด Accept แล้วล็อกอิน Steam บนหน้าเว็บที่เปิดขึ้นมา ห้ามกด Cancel ถ้าไม่ขึ้นหน้านี้ กด ถัดไป"));
            // Steps built with With get an action button in the wizard, labelled with the first
            // argument, and pressing it calls the lambda.
            a.Steps.Add(new PStep("steam", "เปิด Steam แล้วล็อกอินให้เห็นชื่อบัญชีมุมขวาบน").With("เปิด Steam ให้", openSteam));
            a.Steps.Add(new PStep("fivem_link", "เปิด FiveM กดรูปเฟือง (Settings) > Account ถ้ามีปุ่มเขียว Link account ให้กดแล้วล็อกอินบัญชี Cfx.re ถ้าไม่มีปุ่มนี้ข้ามไปขั้นถัดไปได้เลย"));
            a.Steps.Add(new PStep("fivem_change", "ในหน้าเดิม ใต้หัวข้อ IDENTITIES กดปุ่ม Change Default จะมีหน้าเว็บเปิดขึ้นมา"));
            a.Steps.Add(new PStep("linked", "ในหน้าเว็บ หาการ์ดที่ช่อง STEAM ID มีเลข steam:… (ไม่ใช่ N/A) แล้วกด SET AS DEFAULT")
                .Warn("ถ้าทุกการ์ดเป็น N/A ไปดูหัวข้อ ไม่มีการ์ดที่มี Steam"));
            a.Steps.Add(new PStep("confirmed", "ขึ้น License ID Change Confirmed = สำเร็จ กด OKAY")
                .Warn("ถ้าขึ้น Failed สีแดง ไปดูหัวข้อ License ID Failed"));
            a.Steps.Add(new PStep("fivem_channel", "ยังขึ้นไม่พบ Steam อีก: เปลี่ยน Update Channel เป็น Latest (Unstable) ให้ FiveM อัปเดตเป็นรุ่นใหม่สุดที่รองรับระบบ Steam แบบใหม่")
                .With("เปลี่ยนเป็น Latest ให้", () => StartSteps(new[] { "ChannelLatest" }, false))
                .Warn("เข้าได้แล้วอยากกลับเป็นแบบเดิม: แท็บ เครื่องมือ > 08 กลับเป็น Release"));
            a.Steps.Add(new PStep("restart", "ปิด FiveM ให้สนิทแล้วเปิดใหม่ กดเข้าเซิร์ฟ HARBOR CITY ได้เลย")
                .With("ปิด FiveM ให้", () => StartSteps(new[] { "CloseFiveM" }, false))
                .Warn("ตัวละครในเซิร์ฟผูกกับ Steam เปลี่ยน License แล้วตัวละครไม่หาย ขอแค่ใช้ Steam บัญชีเดิม"));

            var b = new Problem { Title = "ไม่มีการ์ดที่มี Steam", Short = "STEAM ID เป็น N/A ทุกใบ" };
            b.Steps.Add(new PStep("linked_na", "ถ้าหน้า Change Default ทุกการ์ดขึ้น STEAM ID เป็น N/A แปลว่า FiveM ในเครื่องยังไม่เคยเห็น Steam"));
            // Switches to the home page and starts a check; RunChecks does nothing if the engine
            // is busy.
            b.Steps.Add(new PStep("no_admin", "ห้ามเปิด FiveM หรือ Steam ด้วย Run as administrator กดปุ่มด้านล่าง โปรแกรมจะเช็กและเอาออกให้")
                .With("ตรวจเครื่องให้", () => { ShowPage("home"); RunChecks(); }));
            // guide is true, so when the run ends Pump opens the first problem at step 1, unless a
            // home-page recheck is pending.
            b.Steps.Add(new PStep("reinstall_fivem", "ล้าง FiveM แล้วลงใหม่ เพื่อล้างไฟล์ที่ค้าง (ตัวเกมและตัวละครไม่หาย)")
                .With("ล้าง + ลง FiveM ใหม่", () =>
                {
                    if (Ask(FiveMWarn + "\n\nทำเลยไหม?"))
                        StartSteps(new[] { "CloseFiveM", "WipeFiveM", "InstallFiveM" }, true);
                }));
            b.Steps.Add(new PStep("steam", "เปิด Steam ล็อกอินให้เสร็จ แล้วค่อยเปิด FiveM ล็อกอิน Cfx.re แล้วกดเข้าเซิร์ฟ ถ้าขึ้นหน้าให้เชื่อม Steam ให้ทำตามบนจอ")
                .With("เปิด Steam ให้", openSteam));
            // Index 2 is the third step of the first problem, which matches the step number given
            // in the text.
            b.Steps.Add(new PStep("fivem_change", "ยังขึ้นไม่พบ Steam อีก ให้ทำหัวข้อ ไม่พบ Steam ตั้งแต่ขั้นที่ 3")
                .With("ไปหัวข้อ ไม่พบ Steam", () => OpenProblem(problems[0], 2)));

            var c = new Problem { Title = "License ID Failed", Short = "SET AS DEFAULT ไม่ผ่าน" };
            c.Steps.Add(new PStep("failed", "ขึ้นแบบนี้ตอนกด SET AS DEFAULT แปลว่าระบบของ FiveM ทำรายการไม่สำเร็จ แก้ตามนี้"));
            c.Steps.Add(new PStep("close_all", "ปิด FiveM, Steam และ Rockstar ให้สนิททั้ง 3 ตัว")
                .With("ปิดให้ทั้ง 3 ตัว", () => StartSteps(new[] { "CloseAll" }, false)));
            c.Steps.Add(new PStep("open_login", "เปิด Steam และ Rockstar Games Launcher แล้วล็อกอินให้เรียบร้อยทั้งคู่")
                .With("เปิด Steam ให้", openSteam));
            c.Steps.Add(new PStep("linked", "เปิด FiveM > Settings > Account > Change Default แล้วกด SET AS DEFAULT ที่การ์ดที่มี steam: อีกครั้ง"));
            c.Steps.Add(new PStep("failed", "ยังขึ้น Failed อีก: รอ 10-30 นาทีแล้วลองใหม่ ปัญหานี้อยู่ที่ระบบของ FiveM เซิร์ฟเราแก้แทนไม่ได้")
                .With("ทักแอดมิน", () => E.OpenUrlNow("https://invite.example/harbor-city")));

            var d = new Problem { Title = "ล็อกอิน Rockstar ไม่ได้", Short = "unable to handle request" };
            d.Steps.Add(new PStep("rs_error", "ขึ้นแบบนี้ตอนล็อกอิน Rockstar ส่วนมากเพราะเวลาในเครื่องไม่ตรง"));
            d.Steps.Add(new PStep("win_time", "กดปุ่มด้านล่าง โปรแกรมจะตั้งเขตเวลาเป็น Bangkok เปิดตั้งเวลาอัตโนมัติ และซิงก์เวลาให้")
                .With("ตั้งเวลาให้", () => StartSteps(new[] { "Time" }, false)));
            d.Steps.Add(new PStep("close_rs", "ปิด Rockstar ให้สนิท แล้วเปิด Rockstar Games Launcher ล็อกอินใหม่")
                .With("ปิด Rockstar ให้", () => StartSteps(new[] { "CloseRockstar" }, false)));
            d.Steps.Add(new PStep("rs_lang", "ยังไม่ได้: ถอนติดตั้ง Rockstar Games Launcher กับ Rockstar Games SDK แล้วลงใหม่ ตอนติดตั้ง หน้าเลือกภาษาให้เลือกภาษาที่ไม่เคยใช้ ถ้ายังไม่หาย ทำซ้ำโดยเปลี่ยนภาษาไปเรื่อย ๆ")
                .With("ถอน + ลง Rockstar ใหม่", () =>
                {
                    if (Ask(RockstarWarn + "\n\nทำเลยไหม?"))
                        StartSteps(new[] { "UninstallRockstar", "WipeRockstar", "InstallRockstar" }, false);
                }));
            d.Steps.Add(new PStep("vpn", "ยังไม่ได้อีก: เปิด VPN แล้วล็อกอิน Rockstar ครั้งเดียว ติ๊ก Auto Sign In จากนั้นปิด VPN ก่อนเข้าเซิร์ฟ")
                .With("โหลด VPN ฟรี (WARP)", () => E.OpenUrlNow("https://one.one.one.one/")));

            var e = new Problem { Title = "เข้าได้แต่ตัวละครหาย", Short = "ขึ้นสร้างตัวละครใหม่" };
            e.Steps.Add(new PStep("steam", "อย่าเพิ่งสร้างตัวละครใหม่ ออกจากเกมก่อน แล้วเช็กว่า Steam ที่เปิดอยู่เป็นบัญชีเดิมที่เคยเล่น ถ้าไม่ใช่ให้สลับบัญชีแล้วเข้าใหม่"));
            e.Steps.Add(new PStep("discord", "ถ้าบัญชีถูกแล้วยังหาย ทักแอดมินในดิสคอร์ด บอกว่าลองอะไรไปแล้ว และแนบรูปหน้า Settings > Account")
                .With("เปิดดิสคอร์ด", () => E.OpenUrlNow("https://invite.example/harbor-city")));

            // List order is part of the contract. Start cards use indexes 0..3, TELLALIO_PROB
            // indexes into this list, and several places open problems[0].
            return new List<Problem> { a, b, c, d, e };
        }

        void BuildTools()
        {
            // Its OnPress is set below after Place, and it reads toggle at press time, so creating
            // toggle afterwards is fine.
            toolsMain = Add(tools, new CButton
            {
                Style = BStyle.Primary, Title = "ล้างแล้วลงใหม่ทั้งหมด",
                Desc = "ตั้งเวลาไทย → ล้าง DNS → ล้าง FiveM → ลง FiveM ใหม่",
                Locked = () => E.Busy
            });
            toolsMain.Place(24, 124, 552, 66);
            toolsMain.OnPress = () =>
            {
                bool withRockstar = toggle.Checked;
                string msg = "จะทำตามลำดับ:\n- ตั้งเวลาเครื่องเป็นเวลาไทย\n- ล้าง DNS\n- ล้าง FiveM แล้วลงใหม่\n"
                    + (withRockstar ? "- ล้าง Rockstar แล้วลง Rockstar Launcher ใหม่\n" : "")
                    + "\n" + FiveMWarn + (withRockstar ? "\n\n" + RockstarWarn : "") + "\n\nเริ่มเลยไหม?";
                if (!Ask(msg)) return;
                // Both lists start with time and DNS, wipe before installing, and pass guide as
                // true so the wizard opens when the run ends.
                if (withRockstar)
                    StartSteps(new[] { "Time", "Dns", "WipeFiveM", "UninstallRockstar", "WipeRockstar", "InstallRockstar", "InstallFiveM" }, true);
                else
                    StartSteps(new[] { "Time", "Dns", "WipeFiveM", "InstallFiveM" }, true);
            };
            toggle = Add(tools, new CToggle { Label = "ล้าง Rockstar ด้วย แล้วลงใหม่  (เซฟเนื้อเรื่อง GTA V + ตั้งค่ากราฟิกจะหาย)" });
            toggle.Place(24, 198, 552, 34);
            // Keeps the main button's description matched to the toggle.
            toggle.Changed = () =>
            {
                toolsMain.Desc = toggle.Checked
                    ? "ตั้งเวลาไทย → ล้าง DNS → ล้าง FiveM + Rockstar → ลงใหม่ทั้งคู่"
                    : "ตั้งเวลาไทย → ล้าง DNS → ล้าง FiveM → ลง FiveM ใหม่";
                toolsMain.Invalidate();
            };

            // The fourth argument is the step key that this card's progress state follows.
            AddCard("01", "ตั้งเวลาไทย", "เขตเวลา UTC+7 + ซิงก์เวลาอัตโนมัติ", "Time", 24, 262, () => StartSteps(new[] { "Time" }, false));
            AddCard("02", "ล้าง DNS", "แก้เน็ตหาเซิร์ฟ Rockstar / FiveM ไม่เจอ", "Dns", 305, 262, () => StartSteps(new[] { "Dns" }, false));
            AddCard("03", "ล้าง FiveM", "ลบให้เกลี้ยง รวมข้อมูลล็อกอิน Cfx.re", "WipeFiveM", 24, 330, () => { if (Ask(FiveMWarn + "\n\nลบเลยไหม?")) StartSteps(new[] { "WipeFiveM" }, false); });
            // Runs two steps, but only the "WipeRockstar" card shows progress, since
            // "UninstallRockstar" has no card.
            AddCard("04", "ล้าง Rockstar", "ถอน Launcher + SDK แล้วล้างโฟลเดอร์", "WipeRockstar", 305, 330, () => { if (Ask(RockstarWarn + "\n\nลบเลยไหม?")) StartSteps(new[] { "UninstallRockstar", "WipeRockstar" }, false); });
            AddCard("05", "ลง Rockstar Launcher", "โหลดจากเว็บ Rockstar แล้วติดตั้ง", "InstallRockstar", 24, 398, () => StartSteps(new[] { "InstallRockstar" }, false));
            AddCard("06", "ลง FiveM", "โหลดจาก fivem.net แล้วติดตั้ง", "InstallFiveM", 305, 398, () => StartSteps(new[] { "InstallFiveM" }, true));
            AddCard("07", "Update Channel = Latest", "แก้ไม่พบ Steam: ให้ FiveM อัปเดตรุ่นใหม่สุด", "ChannelLatest", 24, 466, () => StartSteps(new[] { "ChannelLatest" }, false));
            AddCard("08", "กลับเป็น Release", "Update Channel แบบปกติของ FiveM", "ChannelRelease", 305, 466, () => StartSteps(new[] { "ChannelRelease" }, false));

            // The RichTextBox sits inside the host panel, inset by a 12 / 8 px margin scaled
            // through Theme.Px.
            var host = Add(tools, new LogHost());
            host.Place(24, 534, 552, 66);
            rtb = new RichTextBox
            {
                BackColor = Theme.Panel, ForeColor = Theme.Ink, BorderStyle = BorderStyle.None, ReadOnly = true,
                Font = Theme.F(9), ScrollBars = RichTextBoxScrollBars.Vertical, DetectUrls = false, TabStop = false
            };
            rtb.SetBounds(Theme.Px(12), Theme.Px(8), host.Width - Theme.Px(20), host.Height - Theme.Px(16));
            host.Controls.Add(rtb);

            var hint = Add(tools, new Label
            {
                Text = "ไม่รู้ต้องกดอะไร? กลับไปแท็บ ตรวจเครื่อง กดปุ่มเดียวพอ\nแท็บนี้สำหรับคนที่อยากเลือกทำเองทีละอย่าง",
                ForeColor = Theme.Mute, BackColor = Theme.Bg, Font = Theme.F(8.5), AutoSize = false
            });
            hint.SetBounds(Theme.Px(24), Theme.Px(610), Theme.Px(400), Theme.Px(52));
            var openLog = Add(tools, new CButton
            {
                Style = BStyle.Link, Title = "เปิดไฟล์ log",
                OnPress = () =>
                {
                    // Errors are swallowed; if notepad cannot start, nothing happens.
                    try { Process.Start("notepad.exe", "\"" + Env.LogFile + "\""); } catch { }
                }
            });
            openLog.Place(456, 612, 120, 34);
        }

        /// <summary>
        /// Registers the card under its step key; a repeated key would replace the earlier card in
        /// stepCards.
        /// </summary>
        void AddCard(string num, string title, string desc, string key, int x, int y, Action act)
        {
            var c = Add(tools, new CButton
            {
                Style = BStyle.Card, Num = num,
                Title = title, Desc = desc,
                Locked = () => E.Busy,
                OnPress = act
            });
            c.Place(x, y, 271, 58);
            stepCards[key] = c;
        }

        // --------------------------------------------------------------- log
        void StartSteps(IList<string> steps, bool guide)
        {
            if (E.Busy) { SetStatus("รอขั้นก่อนหน้าให้เสร็จก่อน", Theme.Warn); return; }
            CButton c;
            foreach (var s in steps)
                if (stepCards.TryGetValue(s, out c)) { c.State = ""; c.Invalidate(); }
            showGuideAfter = guide;
            AddLog("head", "เริ่ม: " + string.Join(" → ", steps.Select(s => Names.Of(s))));
            E.Start(steps);
            RefreshLocks();
        }

        /// <summary>
        /// Repaints every control and its children so the Locked lambdas are read again after
        /// E.Busy changes.
        /// </summary>
        void RefreshLocks()
        {
            foreach (Control h in Controls) h.Invalidate(true);
            RepaintStatus();
        }

        void SetStatus(string s, Color c)
        {
            status = s; statusColor = c;
            RepaintStatus();
        }

        /// <summary>
        /// The kind picks a color, and any other kind keeps Ink. The time prefix is written in Mute
        /// and the text in its color, then the box scrolls to the end. The file line uses a full
        /// date, and file errors are ignored.
        /// </summary>
        void AddLog(string kind, string text)
        {
            Color col = Theme.Ink;
            if (kind == "ok") col = Theme.Green;
            else if (kind == "warn") col = Theme.Warn;
            else if (kind == "bad") col = Theme.Bad;
            else if (kind == "dim") col = Theme.Dim;
            else if (kind == "head") col = Theme.Acc;
            rtb.SelectionStart = rtb.TextLength;
            rtb.SelectionColor = Theme.Mute;
            rtb.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  ");
            rtb.SelectionColor = col;
            rtb.AppendText(text + "\n");
            rtb.SelectionStart = rtb.TextLength;
            rtb.ScrollToCaret();
            try { File.AppendAllText(Env.LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + text + Environment.NewLine); } catch { }
            // "dim" entries skip the status line. Plain Ink text appears there as Dim.
            if (kind != "dim") SetStatus(text.Trim(), col == Theme.Ink ? Theme.Dim : col);
        }

        /// <summary>
        /// Drains every queued message on each tick. "step" updates a card and the log, "done" ends
        /// a run, "check" updates one row, and "checkdone" ends a check.
        /// </summary>
        void Pump()
        {
            Msg m;
            while (E.Q.TryDequeue(out m))
            {
                switch (m.Kind)
                {
                    case "log": AddLog(m.A, m.B); break;
                    case "status": SetStatus(m.A, Theme.Warn); break;
                    case "step":
                        CButton sc;
                        if (stepCards.TryGetValue(m.A, out sc)) { sc.State = m.B; sc.Invalidate(); }
                        // Any state other than "run" or "ok" is logged as a failure.
                        if (m.B == "run") AddLog("head", "กำลังทำ: " + Names.Of(m.A));
                        else if (m.B == "ok") AddLog("ok", "เสร็จ: " + Names.Of(m.A));
                        else AddLog("bad", "ไม่สำเร็จ: " + Names.Of(m.A));
                        break;
                    case "done":
                        // A equal to "1" means every step succeeded.
                        bool ok = m.A == "1";
                        AddLog(ok ? "ok" : "warn", ok ? "เสร็จทุกขั้น" : "บางขั้นไม่สำเร็จ ดูรายละเอียดที่แท็บ เครื่องมือ");
                        RefreshLocks();
                        if (Env.Get("TELLALIO_EXIT_WHEN_DONE") == "1") { Close(); return; }
                        // A pending recheck wins. showGuideAfter is then left set, and the guide
                        // is not opened at this point.
                        if (recheckAfter) { recheckAfter = false; RunChecks(); break; }
                        if (showGuideAfter) { showGuideAfter = false; OpenProblem(problems[0], 1); }
                        break;
                    case "check":
                        CheckRow r;
                        if (!rows.TryGetValue(m.A, out r)) break;
                        r.Status = m.B; r.Detail = m.C;
                        // The fix button shows for a bad row, and for a "rockstar" row that
                        // reports "warn".
                        r.Fix.Visible = m.B == "bad" || (m.B == "warn" && m.A == "rockstar");
                        r.Invalidate(true);
                        break;
                    case "checkdone":
                        checkedOnce = true;
                        // The count is taken after all rows have their final status, and one CHECK
                        // line with every row's status goes to the log file.
                        int bad = rows.Values.Count(x => x.Status == "bad");
                        try
                        {
                            File.AppendAllText(Env.LogFile, "CHECK " + string.Join(" | ",
                                rows.Values.Select(x => x.Id + "=" + x.Status + " " + x.Detail)) + Environment.NewLine);
                        }
                        catch { }
                        SetStatus(bad == 0 ? "ตรวจเสร็จ ทุกข้อผ่าน" : "ตรวจเสร็จ เจอ " + bad + " ข้อที่ต้องแก้",
                            bad == 0 ? Theme.Green : Theme.Bad);
                        UpdateHomeMain();
                        RefreshLocks();
                        // Exit-when-done closes after a check only outside screenshot mode, so a
                        // pending snapshot still gets taken.
                        if (Env.Get("TELLALIO_EXIT_WHEN_DONE") == "1" && Env.Get("TELLALIO_SHOT") == null) Close();
                        break;
                }
            }
            // While busy the footer keeps repainting so the dot color stays current.
            if (E.Busy) RepaintStatus();
        }

        /// <summary>
        /// Sets the first status line, then applies the optional environment actions in a fixed
        /// order: page, problem, auto-check, auto-run, command-line steps, and finally the
        /// screenshot timer.
        /// </summary>
        void OnShownHooks()
        {
            SetStatus(Env.Dry ? "โหมดทดสอบ: ไม่ลบ ไม่โหลด ไม่แก้อะไรในเครื่อง"
                : !string.IsNullOrEmpty(Env.Box) ? "โหมด sandbox: ลบจริงเฉพาะใน " + Env.Box
                : "พร้อมแล้ว กด ตรวจเครื่องให้ ได้เลย", Env.Test ? Theme.Warn : Theme.Dim);
            string pg = Env.Get("TELLALIO_PAGE");
            if (!string.IsNullOrEmpty(pg)) ShowPage(pg);
            string prob = Env.Get("TELLALIO_PROB");
            // TELLALIO_PROB indexes the problems list, and TELLALIO_PSTEP defaults to 0 and is
            // clamped by OpenProblem. Non-numeric values throw from int.Parse, and an index beyond
            // the list throws on lookup.
            if (!string.IsNullOrEmpty(prob)) OpenProblem(problems[int.Parse(prob)], int.Parse(Env.Get("TELLALIO_PSTEP") ?? "0"));

            if (Env.Get("TELLALIO_AUTOCHECK") == "1") RunChecks();
            if (Env.Test && Env.Get("TELLALIO_AUTORUN") == "1")
            {
                // Default step list used when TELLALIO_STEPS is absent. The value is split on
                // commas with no trimming.
                string st = Env.Get("TELLALIO_STEPS") ?? "Time,Dns,WipeFiveM,WipeRockstar,InstallRockstar,InstallFiveM";
                // Switches to tools only if TELLALIO_PAGE was not set.
                if (pg == null) ShowPage("tools");
                StartSteps(st.Split(','), false);
            }
            // run the steps passed on the command line
            if (Program.RunSteps != null && Program.RunSteps.Length > 0)
            {
                // Only arguments that are known step keys in Names.Step are kept; if none remain,
                // nothing starts.
                var fromArgs = Program.RunSteps.Where(x => Names.Step.ContainsKey(x)).ToList();
                if (fromArgs.Count > 0) { ShowPage("tools"); StartSteps(fromArgs, false); }
            }

            // screenshot mode: snapshot the window after a delay, then quit
            string shot = Env.Get("TELLALIO_SHOT");
            if (shot != null)
            {
                // Delay before the snapshot, 900 ms unless TELLALIO_SHOT_DELAY sets it.
                var t = new System.Windows.Forms.Timer { Interval = int.Parse(Env.Get("TELLALIO_SHOT_DELAY") ?? "900") };
                t.Tick += (s, e) =>
                {
                    // Stopped first so the snapshot is taken only once.
                    t.Stop();
                    Refresh();   // flush paint queue so the snapshot shows the current screen
                    Application.DoEvents();
                    // DrawToBitmap fills the bitmap first. Outside the off-screen mode the screen
                    // copy then overwrites it with the window as it appears on screen.
                    using (var bmp = new Bitmap(Width, Height))
                    {
                        DrawToBitmap(bmp, new Rectangle(0, 0, Width, Height));
                        // copy the live window from the screen
                        if (Env.Get("TELLALIO_SHOT_DRAW") != "1")
                            using (var g = Graphics.FromImage(bmp))
                                g.CopyFromScreen(new Point(Left, Top), Point.Empty, new Size(Width, Height));
                        // Saved as PNG to the path given in TELLALIO_SHOT, and the form then
                        // closes.
                        bmp.Save(shot, ImageFormat.Png);
                    }
                    Close();
                };
                t.Start();
            }
        }

        /// <summary>
        /// Shown in the Ask dialogs before any wipe or reinstall, and joined into the tools page's
        /// confirmation message.
        /// </summary>
        static readonly string FiveMWarn = "ล้าง FiveM จะลบ:\n- โปรแกรม FiveM ทั้งโฟลเดอร์ (แคช, ReShade, มอดกราฟิกใน FiveM)\n- การตั้งค่า + ข้อมูลล็อกอิน Cfx.re ที่ค้างในเครื่อง\n\nตัวเกม GTA V / Steam / ตัวละครในเซิร์ฟ ไม่หาย";
        static readonly string RockstarWarn = "ล้าง Rockstar จะลบ:\n- ถอนติดตั้ง Rockstar Games Launcher + Rockstar Games SDK (Social Club)\n- โฟลเดอร์ Documents\\Rockstar Games ทั้งหมด\n\nเซฟโหมดเนื้อเรื่อง GTA V และการตั้งค่ากราฟิก GTA V จะหาย\nตัวเกม GTA V / ตัวละครในเซิร์ฟ ไม่หาย";

        // id, title, fix step, fix button label
        static readonly string[][] CheckDefs = new[]
        {
            new[] { "tz", "เขตเวลาเครื่อง (UTC+07:00) Bangkok", "Time", "ตั้งให้" },
            new[] { "clock", "เวลาเครื่องตรงกับเวลาจริง", "Time", "ตั้งให้" },
            new[] { "steam", "Steam เปิดอยู่และล็อกอินแล้ว", "OpenSteam", "เปิดให้" },
            new[] { "runas", "FiveM / Steam ไม่ได้ตั้ง Run as admin", "FixRunAs", "แก้ให้" },
            new[] { "fivem", "ติดตั้ง FiveM แล้ว", "InstallFiveM", "ลงให้" },
            new[] { "rockstar", "ติดตั้ง Rockstar Games Launcher แล้ว", "InstallRockstar", "ลงให้" },
            new[] { "netrs", "เน็ตต่อระบบล็อกอิน Rockstar ได้", "Dns", "ล้าง DNS" },
            new[] { "netcfx", "เน็ตต่อระบบ FiveM ได้", "Dns", "ล้าง DNS" },
        };
    }
}
