/*
 * Shared scale, fonts, colours and drawing helpers for the controls. Px and F multiply by S, so S
 * must be set before the controls' fonts are first built, or Reload must run after it changes. RR
 * builds the rounded-rectangle path that FillRR and StrokeRR fill or outline. Text goes through
 * TextRenderer, using either single-line ellipsis or word-wrap flags.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace TellaLio
{
    /// <summary>Design tokens + drawing helpers.</summary>
    public static class Theme
    {
        public static float S = 1f;                       // DPI scale
        public static string FontName = "Leelawadee UI";  // Thai text
        public static string NumFont = "Segoe UI Semibold";

        public static Color Hex(string h) { return ColorTranslator.FromHtml(h); }
        /// <summary>
        /// Math.Round rounds halves to even, so Px(10) with S = 1.25 gives 12.5, rounded to 12.
        /// </summary>
        public static int Px(double v) { return (int)System.Math.Round(v * S); }
        /// <summary>
        /// Converts points to pixels at 96 per inch, then applies S, and builds the font in pixel
        /// units so the device does not scale it again. For example, 9 pt at S = 1 gives 12 px. A
        /// null family falls back to FontName.
        /// </summary>
        public static Font F(double pt, FontStyle st, string fam) { return new Font(fam ?? FontName, (float)(pt * 96.0 / 72.0 * S), st, GraphicsUnit.Pixel); }
        public static Font F(double pt, FontStyle st) { return F(pt, st, null); }
        public static Font F(double pt) { return F(pt, FontStyle.Regular, null); }

        // ---- Colors ----
        public static Color Bg = Hex("#08080b");
        public static Color Bar = Hex("#0d0d11");
        public static Color Panel = Hex("#111015");
        public static Color Card = Hex("#17161c");
        public static Color CardHi = Hex("#211f28");
        public static Color Line = Hex("#2a2930");
        public static Color Ink = Hex("#f0eeeb");
        public static Color Dim = Hex("#a8a4af");
        public static Color Mute = Hex("#6f6b77");
        public static Color Acc = Hex("#ddd6c6");
        public static Color AccHi = Hex("#efe9dc");
        public static Color AccInk = Hex("#141317");
        public static Color AccSub = Hex("#4a463e");
        public static Color AccOff = Hex("#8d8a82");
        public static Color Green = Hex("#8fcbb4");
        public static Color Warn = Hex("#FFD27A");
        public static Color Bad = Hex("#FF8A8A");

        /// <summary>
        /// No padding keeps text at the given coordinates; an overlong line is cut with a trailing
        /// ellipsis.
        /// </summary>
        public const TextFormatFlags Left = TextFormatFlags.NoPadding | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
        public const TextFormatFlags Wrap = TextFormatFlags.NoPadding | TextFormatFlags.WordBreak;

        /// <summary>
        /// The corner diameter is twice the radius, clamped to the width and height. A tiny radius
        /// or size gives a plain rectangle at least 0.5 wide and high. For r = 12 on a 100 by 20
        /// box, d is clamped to 20, which gives fully round ends.
        /// </summary>
        public static GraphicsPath RR(float x, float y, float w, float h, float r)
        {
            GraphicsPath gp = new GraphicsPath();
            float d = r * 2;
            if (d < 0.5f || w < 0.5f || h < 0.5f) { gp.AddRectangle(new RectangleF(x, y, System.Math.Max(w, 0.5f), System.Math.Max(h, 0.5f))); return gp; }
            if (d > w) d = w; if (d > h) d = h;
            // Arcs run clockwise from the top-left corner, and CloseFigure joins the straight
            // edges between them.
            gp.AddArc(x, y, d, d, 180, 90); gp.AddArc(x + w - d, y, d, d, 270, 90);
            gp.AddArc(x + w - d, y + h - d, d, d, 0, 90); gp.AddArc(x, y + h - d, d, d, 90, 90);
            gp.CloseFigure(); return gp;
        }

        /// <summary>
        /// The path and brush are made and disposed on each call.
        /// </summary>
        public static void FillRR(Graphics g, Color c, RectangleF r, float rad)
        {
            using (GraphicsPath gp = RR(r.X, r.Y, r.Width, r.Height, rad))
            using (SolidBrush b = new SolidBrush(c)) g.FillPath(b, gp);
        }
        public static void StrokeRR(Graphics g, Color c, RectangleF r, float rad, float w)
        {
            using (GraphicsPath gp = RR(r.X, r.Y, r.Width, r.Height, rad))
            using (Pen p = new Pen(c, w)) g.DrawPath(p, gp);
        }

        public static void Text(Graphics g, string s, Font f, Color c, int x, int y)
        {
            TextRenderer.DrawText(g, s, f, new Point(x, y), c, Left);
        }
        public static void TextIn(Graphics g, string s, Font f, Color c, Rectangle r)
        {
            TextRenderer.DrawText(g, s, f, r, c, Left);
        }
        /// <summary>Measure first, then draw wrapped text. Returns the bottom.</summary>
        public static int WrapText(Graphics g, string s, Font f, Color c, int x, int y, int w)
        {
            // Measures with the same Wrap flags and width, so the drawn box fits the text. The box
            // gets 4 px of slack, but the returned bottom is y plus the measured height, so
            // stacked calls ignore the slack.
            Size sz = TextRenderer.MeasureText(g, s, f, new Size(w, 0), Wrap);
            TextRenderer.DrawText(g, s, f, new Rectangle(x, y, w, sz.Height + 4), c, Wrap);
            return y + sz.Height;
        }

        /// <summary>Circled number, built as a path and centred by its bounds.</summary>
        public static void CircleNum(Graphics g, string n, float x, float y, float d, Color fill, Color ink, Font f)
        {
            // The text becomes a path and is centred by its ink bounds rather than font metrics,
            // so digits sit in the middle of the circle.
            using (SolidBrush b = new SolidBrush(fill)) g.FillEllipse(b, x, y, d, d);
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddString(n, f.FontFamily, (int)f.Style, f.Size, new PointF(0, 0), StringFormat.GenericTypographic);
                RectangleF r = gp.GetBounds();
                using (Matrix m = new Matrix())
                {
                    // Moves the centre of the path's bounds onto the circle centre at x + d/2, y +
                    // d/2.
                    m.Translate(x + d / 2f - r.X - r.Width / 2f, y + d / 2f - r.Y - r.Height / 2f);
                    gp.Transform(m);
                }
                using (SolidBrush b = new SolidBrush(ink)) g.FillPath(b, gp);
            }
        }
    }
}
