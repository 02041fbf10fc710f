/*
 * Owner-drawn WinForms controls that share the Surface base, which turns on buffered user
 * painting, tracks hover and lays out in scaled units. Each subclass keeps static fonts built from
 * Theme's scale. Its static Reload rebuilds them, so the fonts follow a later change of Theme.S
 * only after Reload runs. Clicks call the delegates a caller assigns. Paint reads delegates such
 * as Locked or Current at draw time to decide the look. Nothing here repaints when that outside
 * state changes, so the caller must invalidate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TellaLio
{
    /// <summary>
    /// Owner-drawn base for every control here. Entering or leaving with the mouse flips Hover and
    /// repaints, so subclasses can read Hover inside OnPaint.
    /// </summary>
    public class Surface : Control
    {
        public Surface()
        {
            // AllPaintingInWmPaint with UserPaint stops a separate background erase, so Prep's
            // Clear and the drawing reach the screen as one buffered frame. ResizeRedraw repaints
            // the whole surface when its size changes.
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Theme.Bg;
        }
        /// <summary>
        /// Written only by the enter and leave overrides below. A write from outside is not shown
        /// until something invalidates the control.
        /// </summary>
        public bool Hover;
        protected override void OnMouseEnter(EventArgs e) { Hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { Hover = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// Common first step of a subclass OnPaint: it turns on anti-aliasing and wipes the buffer
        /// with BackColor, so the subclass draws on a blank surface.
        /// </summary>
        protected Graphics Prep(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(BackColor);
            return g;
        }
        /// <summary>
        /// Takes unscaled units and converts each one separately through Theme.Px. With S = 1.5,
        /// Place(10, 20, 100, 40) sets the bounds to 15, 30, 150, 60.
        /// </summary>
        public void Place(double x, double y, double w, double h) { SetBounds(Theme.Px(x), Theme.Px(y), Theme.Px(w), Theme.Px(h)); }
    }

    /// <summary>
    /// Primary draws the filled accent button. Card and every other style share the outlined look,
    /// with corner radius 12 for Card and 9 otherwise. Small and Link both draw one centred title.
    /// </summary>
    public enum BStyle { Primary, Card, Small, Link }

    /// <summary>Button: primary / card / row.</summary>
    public class CButton : Surface
    {
        /// <summary>
        /// A non-empty Num is drawn at the left of a Card and pushes the title right. A non-empty
        /// Desc switches a Primary button from a centred title to the two-line layout.
        /// </summary>
        public string Title = "", Desc = "", Num = "";
        public BStyle Style;
        /// <summary>
        /// Only the Card style reads this, and any other value draws no marker dot.
        /// </summary>
        public string State = "";                       // "", run, ok, fail
        /// <summary>
        /// Called at every paint and click, so the button follows outside state without being told.
        /// While it returns true, OnPress is skipped and hover is ignored.
        /// </summary>
        public Func<bool> Locked = () => false;
        public Action OnPress;

        /// <summary>
        /// Rebuilds the shared fonts from the current Theme.S. The field initializers below run
        /// once, with whatever scale was set at first use. After the scale changes, call this
        /// before the next paint.
        /// </summary>
        public static void Reload()
        {
            fPT = Theme.F(13, FontStyle.Bold); fPD = Theme.F(9);
            fCT = Theme.F(10.5, FontStyle.Bold); fCD = Theme.F(8.5);
            fNum = Theme.F(10, FontStyle.Regular, Theme.NumFont);
            fL = Theme.F(9, FontStyle.Bold);
        }
        static Font fPT = Theme.F(13, FontStyle.Bold), fPD = Theme.F(9), fCT = Theme.F(10.5, FontStyle.Bold), fCD = Theme.F(8.5), fNum = Theme.F(10, FontStyle.Regular, Theme.NumFont), fL = Theme.F(9, FontStyle.Bold);

        public CButton() { Cursor = Cursors.Hand; }
        /// <summary>
        /// Base OnClick raises Click handlers whether or not the button is locked; only OnPress is
        /// gated by Locked.
        /// </summary>
        protected override void OnClick(EventArgs e) { base.OnClick(e); if (!Locked() && OnPress != null) OnPress(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Prep(e);
            // A locked button never shows the hover colour.
            bool lk = Locked(), hov = Hover && !lk;
            // The half-pixel inset puts the 1 px outline on pixel centres. Subtracting 1.5 keeps
            // the right and bottom edges inside the control.
            RectangleF b = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);

            if (Style == BStyle.Primary)
            {
                Theme.FillRR(g, lk ? Theme.AccOff : (hov ? Theme.AccHi : Theme.Acc), b, Theme.Px(12));
                // Without Desc the title is centred by measuring it. With Desc, the title and
                // description sit left in stacked bands, and a 70 px right margin leaves room for
                // the arrow.
                if (string.IsNullOrEmpty(Desc))
                {
                    // Centring example: a width of 300 and a measured width of 120 put the text at
                    // x = 90.
                    Size s = TextRenderer.MeasureText(Title, fPT);
                    Theme.Text(g, Title, fPT, Theme.AccInk, (Width - s.Width) / 2, (Height - s.Height) / 2);
                }
                else
                {
                    Theme.TextIn(g, Title, fPT, Theme.AccInk, new Rectangle(Theme.Px(22), Theme.Px(12), Width - Theme.Px(70), Theme.Px(26)));
                    Theme.TextIn(g, Desc, fPD, Theme.AccSub, new Rectangle(Theme.Px(22), Theme.Px(40), Width - Theme.Px(70), Theme.Px(20)));
                    // Centred vertically with the font's line height rather than a measured size.
                    Theme.Text(g, "→", fPT, Theme.AccInk, Width - Theme.Px(44), (Height - fPT.Height) / 2);
                }
                // Primary skips the card fill, outline and text drawing below.
                return;
            }

            Theme.FillRR(g, hov ? Theme.CardHi : Theme.Card, b, Theme.Px(Style == BStyle.Card ? 12 : 9));
            Theme.StrokeRR(g, Theme.Line, b, Theme.Px(Style == BStyle.Card ? 12 : 9), 1f);

            // Locked buttons draw both the title and the description in Mute.
            Color ink = lk ? Theme.Mute : Theme.Ink, sub = lk ? Theme.Mute : Theme.Dim;
            if (Style == BStyle.Card)
            {
                int tx = Theme.Px(16);
                // A number moves the text column from 16 to 44 scaled px, narrowing the title and
                // description boxes by 28.
                if (Num.Length > 0) { Theme.Text(g, Num, fNum, Theme.Mute, Theme.Px(14), Theme.Px(10)); tx = Theme.Px(44); }
                Theme.TextIn(g, Title, fCT, ink, new Rectangle(tx, Theme.Px(9), Width - tx - Theme.Px(24), Theme.Px(22)));
                Theme.TextIn(g, Desc, fCD, sub, new Rectangle(tx, Theme.Px(33), Width - tx - Theme.Px(12), Theme.Px(18)));

                Color marker = Color.Empty;
                if (State == "run") marker = Theme.Warn; else if (State == "ok") marker = Theme.Green; else if (State == "fail") marker = Theme.Bad;
                // Color.Empty means no dot, so a State other than run, ok or fail draws nothing.
                if (marker != Color.Empty)
                    using (SolidBrush br = new SolidBrush(marker)) g.FillEllipse(br, Width - Theme.Px(20), Theme.Px(12), Theme.Px(8), Theme.Px(8));
            }
            else
            {
                Size s = TextRenderer.MeasureText(Title, fL);
                // Math.Max keeps the text at least 8 px from the left edge when the title is wider
                // than the button. Width 60 with text 80 gives -10, which is clamped to Px(8).
                Theme.Text(g, Title, fL, ink, Math.Max(Theme.Px(8), (Width - s.Width) / 2), (Height - s.Height) / 2);
            }
        }

        /// <summary>
        /// Measures with fL, the font of the Small and Link styles, so callers can size such
        /// buttons to their title. The result follows the font set by the last Reload.
        /// </summary>
        public static int TextWidth(string s) { return TextRenderer.MeasureText(s, fL).Width; }
    }

    /// <summary>Checkbox row.</summary>
    public class CToggle : Surface
    {
        public string Label = "";
        public bool Checked;
        public Action Changed;
        public static void Reload() { f = Theme.F(8.5); }
        static Font f = Theme.F(8.5);

        public CToggle() { Cursor = Cursors.Hand; }
        /// <summary>
        /// Checked is flipped and the control invalidated before Changed runs, so the handler
        /// already reads the new value.
        /// </summary>
        protected override void OnClick(EventArgs e) { base.OnClick(e); Checked = !Checked; Invalidate(); if (Changed != null) Changed(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Prep(e);
            // Hover paints a Panel-coloured rounded highlight behind the whole row.
            if (Hover) Theme.FillRR(g, Theme.Panel, new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), Theme.Px(10));
            // An 18 px box, 12 px from the left and centred vertically.
            float s = Theme.Px(18), x = Theme.Px(12), y = (Height - s) / 2f;
            if (Checked)
            {
                Theme.FillRR(g, Theme.Acc, new RectangleF(x, y, s, s), Theme.Px(5));
                // The tick joins three points: from left-middle, down 4 px to the lower middle,
                // then up to the upper right, inside the box.
                using (Pen p = new Pen(Theme.AccInk, Theme.Px(2)))
                    g.DrawLines(p, new[] { new PointF(x + Theme.Px(4), y + s / 2), new PointF(x + Theme.Px(8), y + s / 2 + Theme.Px(4)), new PointF(x + Theme.Px(14), y + s / 2 - Theme.Px(4)) });
            }
            else Theme.StrokeRR(g, Theme.Mute, new RectangleF(x, y, s, s), Theme.Px(5), Theme.Px(1.5));
            // The label starts at 40 px, right of the box, in a box one font line tall plus 4 px.
            Theme.TextIn(g, Label, f, Checked ? Theme.Ink : Theme.Dim, new Rectangle(Theme.Px(40), (Height - f.Height) / 2, Width - Theme.Px(44), f.Height + 4));
        }
    }

    /// <summary>Top tab.</summary>
    public class CTab : Surface
    {
        public string Label = "", Page = "";
        /// <summary>
        /// Current and Go must both be set before the tab is painted or clicked. The tab counts as
        /// active when Page equals the string Current returns.
        /// </summary>
        public Func<string> Current;
        public Action<string> Go;
        public static void Reload() { f = Theme.F(9, FontStyle.Bold); }
        static Font f = Theme.F(9, FontStyle.Bold);

        /// <summary>
        /// BackColor is Bar, so Prep clears to the bar colour instead of Bg.
        /// </summary>
        public CTab() { Cursor = Cursors.Hand; BackColor = Theme.Bar; }
        /// <summary>
        /// Nothing here repaints after Go. The underline moves only when the caller invalidates the
        /// tabs.
        /// </summary>
        protected override void OnClick(EventArgs e) { base.OnClick(e); Go(Page); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Prep(e);
            bool on = Current() == Page;
            Size s = TextRenderer.MeasureText(Label, f);
            Theme.Text(g, Label, f, on || Hover ? Theme.Ink : Theme.Dim, (Width - s.Width) / 2, (Height - s.Height) / 2);
            // The underline is 2 px tall, its top 3 px above the bottom edge, and inset 12 px on
            // each side.
            if (on) using (SolidBrush br = new SolidBrush(Theme.Acc)) g.FillRectangle(br, Theme.Px(12), Height - Theme.Px(3), Width - Theme.Px(24), Theme.Px(2));
        }
    }

    /// <summary>Bar button.</summary>
    public class CBarBtn : Surface
    {
        public string Label = "";
        /// <summary>
        /// Set by the caller; it fills the whole button while hovered.
        /// </summary>
        public Color HoverBg;
        public Action OnPress;
        public static void Reload() { f = Theme.F(10); }
        static Font f = Theme.F(10);

        public CBarBtn() { Cursor = Cursors.Hand; BackColor = Theme.Bar; }
        protected override void OnClick(EventArgs e) { base.OnClick(e); OnPress(); }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Skips Prep, so there is no anti-aliasing, and it clears with HoverBg or Bar rather
            // than BackColor.
            Graphics g = e.Graphics;
            g.Clear(Hover ? HoverBg : Theme.Bar);
            Size s = TextRenderer.MeasureText(Label, f);
            Theme.Text(g, Label, f, Hover ? Theme.Ink : Theme.Dim, (Width - s.Width) / 2, (Height - s.Height) / 2);
        }
    }

    /// <summary>One status row.</summary>
    public class CheckRow : Surface
    {
        /// <summary>
        /// Detail starts as a fixed placeholder text until something writes to it.
        /// </summary>
        public string Title = "", Detail = "ยังไม่ได้ตรวจ";
        /// <summary>
        /// Any other value draws like idle.
        /// </summary>
        public string Status = "idle"; // idle | ok | warn | bad | run
        public string Id;
        public string FixStep;
        public CButton Fix;
        public static void Reload() { fT = Theme.F(10, FontStyle.Bold); fD = Theme.F(8.5); }
        static Font fT = Theme.F(10, FontStyle.Bold), fD = Theme.F(8.5);

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Prep(e);
            RectangleF b = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            Theme.FillRR(g, Theme.Card, b, Theme.Px(11));
            // A bad row gets a translucent outline in the same red as Bad, at alpha 90.
            Theme.StrokeRR(g, Status == "bad" ? Color.FromArgb(90, 255, 138, 138) : Theme.Line, b, Theme.Px(11), 1f);

            float dot = Theme.Px(20), tx = Theme.Px(14), dy = (Height - dot) / 2f;
            Color c = Theme.Mute; string mark = "";
            if (Status == "ok") { c = Theme.Green; mark = "ok"; }
            else if (Status == "bad") { c = Theme.Bad; mark = "bad"; }
            else if (Status == "warn") { c = Theme.Warn; mark = "warn"; }
            else if (Status == "run") { c = Theme.Warn; }

            // Idle and run have no mark and draw a hollow ring, Mute for idle and Warn for run.
            // Ok, bad and warn draw a filled disc with a drawn glyph.
            if (mark.Length == 0)
            {
                // Inset by 1 px and shrunk by 2 so the 2 px pen stays inside the dot's box.
                using (Pen p = new Pen(c, Theme.Px(2))) g.DrawEllipse(p, tx + 1, dy + 1, dot - 2, dot - 2);
            }
            else
            {
                using (SolidBrush br = new SolidBrush(c)) g.FillEllipse(br, tx, dy, dot, dot);
                // Icon drawn, not typed.
                using (Pen p = new Pen(Theme.AccInk, Theme.Px(2.2)) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    // r is a little under a quarter of the dot. With dot 20, r is about 4.76, so
                    // each glyph spans roughly 9.5 px around the centre.
                    float cx = tx + dot / 2f, cy = dy + dot / 2f, r = dot / 4.2f;
                    // Ok draws a tick and bad draws an X. Warn draws a bar from the top down to
                    // just below centre, plus a very short segment lower down that the round caps
                    // turn into a dot.
                    if (mark == "ok") g.DrawLines(p, new[] { new PointF(cx - r, cy), new PointF(cx - r / 3, cy + r * 0.8f), new PointF(cx + r, cy - r * 0.8f) });
                    else if (mark == "bad") { g.DrawLine(p, cx - r * 0.8f, cy - r * 0.8f, cx + r * 0.8f, cy + r * 0.8f); g.DrawLine(p, cx + r * 0.8f, cy - r * 0.8f, cx - r * 0.8f, cy + r * 0.8f); }
                    else { g.DrawLine(p, cx, cy - r, cx, cy + r * 0.2f); g.DrawLine(p, cx, cy + r * 0.85f, cx, cy + r * 0.9f); }
                }
            }

            // The text column starts at 46 px, past the 14 px inset and the 20 px dot.
            int x2 = Theme.Px(46);
            // Fix is not painted here. When it is set and visible, its width plus 22 px is kept
            // free at the right so the text stops before it.
            int detW = Width - x2 - (Fix != null && Fix.Visible ? Fix.Width + Theme.Px(22) : Theme.Px(12));
            Theme.TextIn(g, Title, fT, Theme.Ink, new Rectangle(x2, Theme.Px(7), detW, Theme.Px(20)));
            Color dc = Status == "bad" ? Theme.Bad : (Status == "warn" ? Theme.Warn : Theme.Dim);
            Theme.TextIn(g, Detail, fD, dc, new Rectangle(x2, Theme.Px(28), detW, Theme.Px(18)));
        }
    }

    /// <summary>Picture card.</summary>
    public class CPicCard : Surface
    {
        public string Label = "", Sub = "";
        public string Pic;
        public Action OnPress;
        public CPicCard() { Cursor = Cursors.Hand; }
        public static void Reload() { fT = Theme.F(11, FontStyle.Bold); fD = Theme.F(8.5); }
        static Font fT = Theme.F(11, FontStyle.Bold), fD = Theme.F(8.5);

        protected override void OnClick(EventArgs e) { base.OnClick(e); if (OnPress != null) OnPress(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Prep(e);
            RectangleF b = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            Theme.FillRR(g, Hover ? Theme.CardHi : Theme.Card, b, Theme.Px(14));
            // Hover swaps the outline to a thicker accent stroke.
            Theme.StrokeRR(g, Hover ? Theme.Acc : Theme.Line, b, Theme.Px(14), Hover ? 1.5f : 1f);

            // Pic
            RectangleF pr = new RectangleF(Theme.Px(10), Theme.Px(10), Width - Theme.Px(20), Height - Theme.Px(66));
            // Any exception from the picture call is swallowed so the card's text still paints.
            // The picture box is inset 10 px and leaves 66 px at the bottom for the text.
            try { Mocks.Draw(g, Pic, pr, 0.6f); } catch { }
            // Set again after the picture call so the text and arrow below draw anti-aliased,
            // whatever mode that call left.
            g.SmoothingMode = SmoothingMode.AntiAlias;

            Theme.TextIn(g, Label, fT, Theme.Ink, new Rectangle(Theme.Px(14), Height - Theme.Px(52), Width - Theme.Px(50), Theme.Px(24)));
            Theme.TextIn(g, Sub, fD, Theme.Dim, new Rectangle(Theme.Px(14), Height - Theme.Px(27), Width - Theme.Px(50), Theme.Px(18)));
            // This font is made and disposed on every paint instead of being kept in a static
            // field.
            using (Font fA = Theme.F(16, FontStyle.Bold))
                Theme.Text(g, "›", fA, Hover ? Theme.Acc : Theme.Mute, Width - Theme.Px(30), Height - Theme.Px(52));
        }
    }

    /// <summary>Problem picker item.</summary>
    public class CProbItem : Surface
    {
        public Problem P;
        public Func<Problem> Current;
        public Action<Problem> Pick;
        public static void Reload() { fT = Theme.F(10, FontStyle.Bold); fD = Theme.F(8.5); }
        static Font fT = Theme.F(10, FontStyle.Bold), fD = Theme.F(8.5);

        public CProbItem() { Cursor = Cursors.Hand; }
        /// <summary>
        /// Pick must be set. Repainting the old and new selection is left to the caller.
        /// </summary>
        protected override void OnClick(EventArgs e) { base.OnClick(e); Pick(P); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Prep(e);
            // Compared by reference, so an equal but different Problem instance is not
            // highlighted.
            bool on = ReferenceEquals(Current(), P);
            RectangleF b = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            Theme.FillRR(g, on || Hover ? Theme.CardHi : Theme.Card, b, Theme.Px(12));
            Theme.StrokeRR(g, on ? Theme.Acc : Theme.Line, b, Theme.Px(12), 1f);
            // P must be set before the first paint, because its Title and Short are read here.
            Theme.TextIn(g, P.Title, fT, on ? Theme.Ink : Theme.Dim, new Rectangle(Theme.Px(14), Theme.Px(9), Width - Theme.Px(22), Theme.Px(22)));
            Theme.TextIn(g, P.Short, fD, Theme.Mute, new Rectangle(Theme.Px(14), Theme.Px(33), Width - Theme.Px(22), Theme.Px(18)));
        }
    }
}
