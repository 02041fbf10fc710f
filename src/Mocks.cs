/*
 * Draws fixed illustrations of app screens, dialogs and step sequences with GDI+ shapes and text
 * instead of bitmaps. Draw is the entry point: it scales a fixed 334×196 design canvas into the
 * caller's rectangle, centres it, and dispatches on an id string to one scene method. Every scene
 * builds from the same small helpers. RR makes rounded paths, Fill and Stroke paint them, T and TC
 * write text, and Highlight draws a pulsing call-out frame. The pulse value is passed down from
 * Draw so the call-out frames change size and opacity between frames; scenes that take no pulse
 * draw nothing animated.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace TellaLio
{
    // เป็น UI แบบ pixel ไม่ใช้รูปอ้างอิง แต่วาดเอง ให้หน้าตาตรงเดิม
    // ข้อความที่ไม่มีอักษรไทยใช้ Segoe UI
    public static class Mocks
    {
        // ------------------------------------------------------- สี

        private static readonly Color Win    = Color.FromArgb( 22,  22,  26);
        /// <summary>
        /// Palette shared by all scenes: background, title bar, divider line, three text tones, and
        /// accent colours. Hi is the only colour used for Highlight frames and tags.
        /// </summary>
        private static readonly Color WinBar = Color.FromArgb( 30,  30,  36);
        private static readonly Color WinLine= Color.FromArgb( 52,  52,  60);
        private static readonly Color Txt    = Color.FromArgb(232, 230, 236);
        private static readonly Color TxtDim = Color.FromArgb(150, 147, 158);
        private static readonly Color TxtMute= Color.FromArgb(105, 102, 114);
        private static readonly Color Green  = Color.FromArgb( 84, 150,  72);
        private static readonly Color Pink   = Color.FromArgb(128,  26,  70);
        private static readonly Color Red    = Color.FromArgb(205,  40,  40);
        private static readonly Color Hi     = Color.FromArgb(255, 210, 122);

        /// <summary>
        /// Size of the design canvas. All scene coordinates are in this space, and Draw scales it
        /// to fit the destination, so these must match the layout numbers used in every scene.
        /// </summary>
        public const float W = 334f, H = 196f;

        /// <summary>
        /// Creates a new Font sized in pixels, so sizes stay consistent under the scale transform.
        /// Each call returns a fresh instance that the receiver must dispose; T and TC do so after
        /// drawing.
        /// </summary>
        private static Font F(float px, FontStyle st)
        {
            return new Font(Theme.FontName, px, st, GraphicsUnit.Pixel);
        }
        private static Font F(float px) { return F(px, FontStyle.Regular); }

        // --------------------------------------------------- entry

        public static void Draw(Graphics g, string id, RectangleF dest, float pulse)
        {
            // The state is saved before the smoothing modes and transforms change, so the Restore
            // at the end puts back the caller's modes, transform and clip together.
            var st = g.Save();
            g.SmoothingMode     = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            // ย่อ/ขยายให้พอดี dest แล้วจัดกลาง
            float s = Math.Min(dest.Width / W, dest.Height / H);
            // The offset centres the scaled canvas on whichever axis has spare room. For example,
            // with dest 668×196, s = min(2, 1) = 1, so x is offset by (668 − 334) / 2 = 167 and y
            // by 0.
            g.TranslateTransform(dest.X + (dest.Width - W * s) / 2f,
                                 dest.Y + (dest.Height - H * s) / 2f);
            g.ScaleTransform(s, s);

            // An id with no matching case draws nothing; only the transform is applied and then
            // undone.
            switch (id)
            {
                case "conn_failed":     ConnFailed(g);            break;
                case "steam":           Steam(g, pulse);          break;
                case "fivem_link":      FiveMSettings(g, pulse, true);  break;
                case "fivem_change":    FiveMSettings(g, pulse, false); break;
                case "linked":          Linked(g, pulse, true);   break;
                case "linked_na":       Linked(g, pulse, false);  break;
                case "confirmed":       Modal(g, pulse, true);    break;
                case "failed":          Modal(g, pulse, false);   break;
                case "restart":         Tiles(g, pulse, new[] { "FiveM", "FiveM", "NORTH HARBOR" }, new[] { "ปิด", "เปิดใหม่", "เข้าเซิร์ฟ" }, new[] { 2, 1, 1 }); break;
                case "close_all":       Tiles(g, pulse, new[] { "FiveM", "Steam", "Rockstar" }, new[] { "ปิด", "ปิด", "ปิด" }, new[] { 2, 2, 2 }); break;
                case "close_rs":        Tiles(g, pulse, new[] { "Rockstar", "Rockstar" }, new[] { "ปิดให้สนิท", "เปิด + ล็อกอินใหม่" }, new[] { 2, 1 }); break;
                case "reinstall_fivem": Tiles(g, pulse, new[] { "FiveM", "FiveM" }, new[] { "ล้างให้เกลี้ยง", "ลงใหม่" }, new[] { 2, 1 }); break;
                case "steam_auth":   SteamAuth(g, pulse);      break;
                case "fivem_channel":Channel(g, pulse);        break;
                case "open_login":   Tiles(g, pulse, new[] { "Steam", "Rockstar" }, new[] { "ล็อกอินแล้ว", "ล็อกอินแล้ว" }, new[] { 1, 1 }); break;
                case "win_time":     WinTime(g, pulse);        break;
                case "rs_error":     RsError(g);               break;
                case "rs_lang":      RsLang(g, pulse);         break;
                case "vpn":          Vpn(g, pulse);            break;
                case "no_admin":     NoAdmin(g);               break;
                case "discord":      Discord(g, pulse);        break;
                case "tool":          Tool(g, pulse);           break;
            }
            // Without this Restore, the scale and translation would stay on the caller's Graphics
            // and affect whatever it draws next.
            g.Restore(st);
        }

        // ------------------------------------------------- วาดพื้น

        // สี่เหลี่ยมมุมมน รัศมี r
        private static GraphicsPath RR(float x, float y, float w, float h, float r)
        {
            // Builds a closed rounded-rectangle path that the caller owns and must dispose; Fill,
            // Stroke and Window wrap it in using.
            var p = new GraphicsPath();

            // รัศมีหรือขนาดเล็กเกินไป วาดเป็นสี่เหลี่ยมธรรมดา
            float d = r * 2f;
            // Zero radius, or a box under half a pixel, gives a plain rectangle at least 0.5 wide
            // and high, so AddArc never gets a degenerate size. Scenes rely on this to draw
            // square-cornered fills by passing r = 0.
            if (d < 0.5f || w < 0.5f || h < 0.5f)
            {
                p.AddRectangle(new RectangleF(x, y, Math.Max(w, .5f), Math.Max(h, .5f)));
                return p;
            }

            // The corner diameter is clamped to the smaller side, so an oversized radius produces
            // a capsule rather than overlapping arcs. For example, w = 86, h = 20 and r = 10 give
            // d = 20, which yields fully round ends.
            if (d > w) d = w;
            if (d > h) d = h;
            // The four arcs go clockwise from the top-left corner (180°, 270°, 0°, 90°), and
            // CloseFigure adds the straight edges between them.
            p.AddArc(x,         y,         d, d, 180, 90);
            p.AddArc(x + w - d, y,         d, d, 270, 90);
            p.AddArc(x + w - d, y + h - d, d, d,   0, 90);
            p.AddArc(x,         y + h - d, d, d,  90, 90);
            p.CloseFigure();
            return p;
        }

        /// <summary>
        /// Fills a rounded box in a solid colour. The path and brush are disposed straight away, so
        /// repeated calls per frame do not hold GDI handles.
        /// </summary>
        private static void Fill(Graphics g, Color c, float x, float y, float w, float h, float r)
        {
            using (var p = RR(x, y, w, h, r))
            using (var b = new SolidBrush(c)) g.FillPath(b, p);
        }

        /// <summary>
        /// Outlines a rounded box with a pen of width wd. The pen is centred on the path, so half
        /// the width falls outside the box.
        /// </summary>
        private static void Stroke(Graphics g, Color c, float x, float y, float w, float h, float r, float wd)
        {
            using (var p = RR(x, y, w, h, r))
            using (var pen = new Pen(c, wd)) g.DrawPath(pen, p);
        }

        // ถ้ามีอักษรไทยใช้ฟอนต์เดิม ไม่มีก็เปลี่ยนเป็น Segoe UI
        private static Font Pick(string s, Font f)
        {
            // Scans for any character in the Thai Unicode block. A single Thai character is enough
            // to keep the supplied font.
            foreach (char c in s)
                if (c >= '\u0E00' && c <= '\u0E7F')   // ช่วงอักษรไทยทั้งหมด
                    return f;

            // Strings with no Thai characters get Segoe UI at 96% of the requested size, keeping
            // the same style and pixel unit.
            var sub = new Font("Segoe UI", f.Size * 0.96f, f.Style, GraphicsUnit.Pixel);
            // Pick takes ownership of f. When it substitutes a font it disposes the original, so
            // callers must not use their font again after passing it in.
            f.Dispose();
            return sub;
        }

        /// <summary>
        /// Draws text with its top-left corner at (x, y). GenericTypographic removes GDI+'s default
        /// padding so text lines up with the layout numbers. The font passed in is consumed and
        /// disposed here.
        /// </summary>
        private static void T(Graphics g, string s, Font f, Color c, float x, float y)
        {
            f = Pick(s, f);
            using (var b = new SolidBrush(c))
                g.DrawString(s, f, b, x, y, StringFormat.GenericTypographic);
            f.Dispose();
        }

        /// <summary>
        /// Centres text both ways inside r. The typographic format is copied before alignment is
        /// set, so the shared GenericTypographic instance is left unchanged.
        /// </summary>
        private static void TC(Graphics g, string s, Font f, Color c, RectangleF r)
        {
            f = Pick(s, f);
            using (var b = new SolidBrush(c))
            using (var sf = new StringFormat(StringFormat.GenericTypographic))
            {
                sf.Alignment     = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                g.DrawString(s, f, b, r, sf);
            }
            f.Dispose();
        }

        // กรอบหน้าต่างจำลอง พร้อมแถบชื่อ
        private static void Window(Graphics g, string title)
        {
            // The frame is inset by half a pixel so a 1-pixel stroke falls on whole pixels at
            // scale 1 and stays inside the canvas.
            Fill(g, Win, .5f, .5f, W - 1, H - 1, 8);
            Stroke(g, WinLine, .5f, .5f, W - 1, H - 1, 8, 1);

            // แถบบนโค้ง แค่มุมบน
            using (var top = RR(.5f, .5f, W - 1, 22, 8))
            {
                // The current clip is saved, narrowed to the band above y = 22 for the bar fill,
                // then put back and disposed. This keeps the nested clip from affecting the rest
                // of the scene.
                var clip = g.Clip;
                g.SetClip(new RectangleF(0, 0, W, 22));
                using (var b = new SolidBrush(WinBar)) g.FillPath(b, top);
                g.Clip = clip;
                clip.Dispose();
            }
            using (var pen = new Pen(WinLine))
                g.DrawLine(pen, 1, 22, W - 1, 22);

            // The title uses the same text path as scene labels, so a Thai title keeps the theme
            // font and a Latin one switches to Segoe UI.
            T(g, title, F(9.5f), TxtDim, 10, 6);

            // 3 จุด ปุ่ม window ตกแต่ง
            for (int i = 0; i < 3; i++)
                using (var b = new SolidBrush(TxtMute))
                    g.FillEllipse(b, W - 16 - i * 11, 9, 5, 5);
        }

        // กรอบกะพริบรอบจุดที่ต้องกด พร้อมป้ายบอก
        private static void Highlight(Graphics g, float x, float y, float w, float h,
                                      float pulse, string tag, float tagX = -1, float tagY = -1)
        {
            // With pulse at 0 the frame sits 2 px outside the target and grows to 5 px at pulse 1.
            // The corner radius grows with it (7 + pad) so the frame stays concentric.
            float pad = 2f + pulse * 3f;
            // Opacity runs from 110 at pulse 0 to 255 at pulse 1. Pulse must stay within 0..1,
            // because Color.FromArgb throws when alpha falls outside 0..255.
            int   a   = (int)(110 + 145 * pulse);

            Stroke(g, Color.FromArgb(a, Hi),
                   x - pad, y - pad, w + pad * 2, h + pad * 2, 7 + pad, 2f);

            // A null tag draws only the frame. Linked and Modal use this when a single label
            // covers several frames, or when none is needed.
            if (tag == null) return;

            // วัดความกว้างป้าย
            using (var f  = F(9, FontStyle.Bold))
            {
                // Width is measured with the same bold 9 px font used to draw the tag, and
                // wrapping is capped at 400 px. The tag box is 12 px wider (6 px padding each
                // side) and 16 px high.
                var sz = g.MeasureString(tag, f, 400, StringFormat.GenericTypographic);
                float bw = sz.Width + 12, bh = 16;
                // By default the tag is centred under the target and clamped to 4 px from each
                // canvas edge. For example, the Steam scene target at x = 242, w = 84 centres on
                // 284, and the clamp pulls a wide tag left so it ends by x = 330.
                float bx = Math.Min(Math.Max(x + w / 2 - bw / 2, 4), W - bw - 4);
                float by = y + h + pad + 5;
                // If a tag below the target would pass within 2 px of the bottom edge, it moves
                // above the target, mirroring the same gap.
                if (by + bh > H - 2) by = y - pad - bh - 5;
                // tagX and tagY default to −1, and any non-negative value overrides the computed
                // position. Most scenes pin the tag beside or away from the frame this way.
                if (tagX >= 0) bx = tagX;
                if (tagY >= 0) by = tagY;

                Fill(g, Hi, bx, by, bw, bh, 8);
                using (var t = new SolidBrush(Color.FromArgb(20, 19, 23)))
                    g.DrawString(tag, f, t, bx + 6, by + 2, StringFormat.GenericTypographic);
            }
        }

        // ปุ่มทรงแคปซูล เช่น "Change Default ↗"
        private static void Pill(Graphics g, float x, float y, float w, float h,
                                 Color fill, Color ink, string label, bool outline)
        {
            // The capsule radius is half the height, which RR clamps to a full semicircle at each
            // end. An outlined pill ignores fill and strokes in the ink colour instead.
            if (outline) Stroke(g, ink, x, y, w, h, h / 2, 1.2f);
            else Fill(g, fill, x, y, w, h, h / 2);
            TC(g, label, F(9.5f, FontStyle.Bold), ink, new RectangleF(x, y, w, h));
        }

        /// <summary>
        /// Draws a dark 9 px bar where an identifier value would appear, so no real value is ever
        /// shown.
        /// </summary>
        private static void Redact(Graphics g, float x, float y, float w)
        {
            Fill(g, Color.FromArgb(10, 10, 12), x, y, w, 9, 2);
        }

        // -------------------------------------------------- หน้า content

        // FiveM เชื่อมต่อไม่ได้ เพราะไม่พบ Steam
        private static void ConnFailed(Graphics g)
        {
            Window(g, "FiveM");

            T(g, "NORTH HARBOR", F(12, FontStyle.Bold), Txt, 16, 34);
            T(g, "Connection failed", F(14, FontStyle.Bold), Color.FromArgb(235, 80, 70), 16, 58);

            T(g, "Connection rejected by server: [ESX] There was an", F(9), TxtDim, 16, 84);
            T(g, "error loading your character!", F(9), TxtDim, 16, 97);

            // The alpha of 60 makes this a translucent red band behind the error code line,
            // tinting the window background rather than covering it.
            Fill(g, Color.FromArgb(60, 235, 80, 70), 14, 113, 220, 18, 4);
            T(g, "Error code: identifier-missing ไม่พบ Steam",
              F(9.5f, FontStyle.Bold), Color.FromArgb(255, 150, 140), 20, 116);

            Stroke(g, TxtMute, 16, 164, 302, 20, 10, 1);
            TC(g, "Close", F(9.5f), Txt, new RectangleF(16, 164, 302, 20));
        }

        // Steam ต้องล็อกอินอยู่ เห็นชื่อบัญชีมุมบน
        private static void Steam(Graphics g, float pulse)
        {
            Window(g, "Steam");

            // แถบ nav ของ Steam
            Fill(g, Color.FromArgb(23, 29, 37), 1, 23, W - 2, 30, 0);
            // Nav labels are placed at fixed 66 px steps from x = 12, so the three labels start at
            // 12, 78 and 144.
            string[] nav = { "STORE", "LIBRARY", "COMMUNITY" };
            float nx = 12;
            foreach (var n in nav) { T(g, n, F(10, FontStyle.Bold), Txt, nx, 32); nx += 66; }

            // ไอคอน + ชื่อบัญชี
            using (var dot = new SolidBrush(Color.FromArgb(90, 160, 220)))
                g.FillEllipse(dot, 246, 30, 16, 16);
            T(g, "ชื่อบัญชีคุณ", F(9.5f), Txt, 266, 32);

            // The frame surrounds both the avatar dot at 246 and the name text at 266, which fits
            // inside 242 + 84.
            Highlight(g, 242, 27, 84, 22, pulse, "ต้องเห็นชื่อบัญชี");

            for (int i = 0; i < 3; i++)
                Fill(g, Color.FromArgb(32, 38, 48), 12 + i * 106, 92, 96, 92, 4);

            T(g, "Grand Theft Auto V", F(8.5f), TxtDim, 16, 168);
        }

        // FiveM Settings > Account
        private static void FiveMSettings(Graphics g, float pulse, bool linkStep)
        {
            Window(g, "FiveM  ·  Settings");

            // menu ซ้าย
            Fill(g, Color.FromArgb(38, 38, 44), 10, 32, 92, 20, 4);
            T(g, "Account",   F(10), Txt, 18, 36);
            T(g, "Interface", F(10), TxtDim, 18, 60);
            T(g, "Game",      F(10), TxtDim, 18, 82);

            using (var sep = new Pen(WinLine))
                g.DrawLine(sep, 108, 30, 108, 188);

            float cx = 118;
            T(g, "CONNECTED CFX.RE ACCOUNT", F(8.5f, FontStyle.Bold), TxtDim, cx, 32);

            // Link account อยู่บน
            Pill(g, cx, 50, 86, 20, Green, Color.White, "Link account", false);

            T(g, "PLAYER NAME", F(8.5f, FontStyle.Bold), TxtDim, cx, 80);
            Fill(g, Color.FromArgb(12, 12, 14), cx, 92, 204, 14, 3);

            T(g, "IDENTITIES", F(8.5f, FontStyle.Bold), TxtDim, cx, 112);
            T(g, "license:",  F(9), TxtDim, cx, 126); Redact(g, cx + 40, 128, 120);
            T(g, "discord",   F(9), TxtDim, cx, 140); Redact(g, cx + 40, 142, 60);

            Pill(g, cx, 160, 104, 20, Color.Empty, Txt, "Change Default  ↗", true);

            // linkStep selects which of the two pills gets the call-out: the green link pill at y
            // = 50, or the outlined pill at y = 160. Each tag is pinned to the right of its pill.
            if (linkStep)
            {
                // วงปุ่มบน แล้วบอกว่า "ถ้ามี"
                Highlight(g, cx, 50, 86, 20, pulse, "ถ้ามีปุ่มนี้ กดก่อน", cx + 96, 52);
            }
            else
            {
                Highlight(g, cx, 160, 104, 20, pulse, "กดตรงนี้", cx + 114, 162);
            }
        }

        // dialog auth ของ Steam
        private static void SteamAuth(Graphics g, float pulse)
        {
            Fill(g, Color.FromArgb(16, 17, 22), .5f, .5f, W - 1, H - 1, 8);

            // dx = 47 centres the 240-wide dialog, since (334 − 240) / 2 = 47.
            float dx = 47, dy = 30, dw = 240, dh = 136;
            Fill(g, Color.FromArgb(34, 36, 44), dx, dy, dw, dh, 8);
            Stroke(g, WinLine, dx, dy, dw, dh, 8, 1);

            T(g, "Steam Authentication", F(11.5f, FontStyle.Bold), Txt, dx + 14, dy + 12);
            T(g, "You need to link a Steam account to FiveM", F(8.5f), TxtDim, dx + 14, dy + 38);
            T(g, "in order to play on this server.",          F(8.5f), TxtDim, dx + 14, dy + 52);

            Fill(g, Color.FromArgb(40, 110, 220), dx + 14, dy + 76, dw - 28, 24, 4);
            TC(g, "Accept", F(10, FontStyle.Bold), Color.White,
               new RectangleF(dx + 14, dy + 76, dw - 28, 24));

            Stroke(g, TxtMute, dx + 14, dy + 106, dw - 28, 20, 4, 1);
            TC(g, "Cancel", F(9), TxtDim, new RectangleF(dx + 14, dy + 106, dw - 28, 20));

            // The tag is pinned to (96, 172) below the dialog rather than below the button, where
            // the automatic placement would land on the Cancel button.
            Highlight(g, dx + 14, dy + 76, dw - 28, 24, pulse, "กด Accept (ห้ามกด Cancel)", 96, 172);
        }

        // FiveM Settings > Game ส่วน UPDATE CHANNEL
        private static void Channel(Graphics g, float pulse)
        {
            Window(g, "FiveM  ·  Settings");

            T(g, "Account",   F(10), TxtDim, 18, 36);
            T(g, "Interface", F(10), TxtDim, 18, 60);
            Fill(g, Color.FromArgb(38, 38, 44), 10, 78, 92, 20, 4);
            T(g, "Game", F(10), Txt, 18, 82);

            using (var sep = new Pen(WinLine))
                g.DrawLine(sep, 108, 30, 108, 188);

            T(g, "UPDATE CHANNEL", F(8.5f, FontStyle.Bold), TxtDim, 118, 34);

            // ตัวเลือก 3 ช่อง ช่อง Latest ถูกเลือกอยู่
            string[] ch = { "Release", "Beta", "Latest (Unstable)" };
            // The segment widths plus 2 px gaps step sx from 118 to 176 to 222 to 328. That puts
            // the third segment at 222..326, which the call-out frame at x = 222, width 106
            // surrounds.
            float[] cw = { 56, 44, 104 };
            float sx = 118;
            Stroke(g, WinLine, 118, 48, 212, 24, 4, 1);
            for (int i = 0; i < 3; i++)
            {
                // Only the third segment gets the filled "selected" background, inset 2 px
                // horizontally and vertically inside its cell.
                if (i == 2) Fill(g, Color.FromArgb(70, 72, 84), sx + 2, 50, cw[i] - 2, 20, 3);
                TC(g, ch[i], F(9, i == 2 ? FontStyle.Bold : FontStyle.Regular),
                   i == 2 ? Txt : TxtDim, new RectangleF(sx, 48, cw[i], 24));
                sx += cw[i] + 2;
            }

            // วงช่อง Latest + บอกให้ปิด-เปิดใหม่
            Highlight(g, 222, 48, 106, 24, pulse, "เลือกอันนี้ แล้วปิด-เปิด FiveM ใหม่", 150, 84);

            // แถวล่าง ไม่เกี่ยว
            T(g, "NUI IN-PROCESS GPU", F(8.5f, FontStyle.Bold), TxtDim, 118, 112);
            Fill(g, Color.FromArgb(12, 12, 14), 118, 126, 204, 14, 3);
        }

        // หน้าเว็บ Linked Identities
        private static void Linked(Graphics g, float pulse, bool hasSteam)
        {
            Window(g, "Linked Identities  (หน้าเว็บ)");

            T(g, "Linked Identities", F(13, FontStyle.Bold), Txt, 14, 30);

            // 2 ใบ
            for (int i = 0; i < 2; i++)
            {
                // The two cards sit at x = 14 and x = 170 (a 156 px step for 148 px cards, leaving
                // an 8 px gap).
                float x = 14 + i * 156, y = 54, w = 148, h = 128;
                Fill(g, Color.FromArgb(30, 32, 40), x, y, w, h, 5);

                // ใบแรกมีแถบเขียวด้านบน
                if (i == 0) Fill(g, Color.FromArgb(45, 180, 90), x, y, w, 4, 2);

                T(g, "LICENSE ID", F(7.5f, FontStyle.Bold), TxtDim, x + 8, y + 12);
                Redact(g, x + 8, y + 26, w - 16);

                T(g, "STEAM ID", F(7.5f, FontStyle.Bold), TxtDim, x + 8, y + 46);
                // A Steam value appears only on the second card and only when hasSteam is set. The
                // first card always shows N/A, so the scene contrasts the two.
                bool showSteam = hasSteam && i == 1;
                T(g, showSteam ? "steam:1100001…" : "N/A",
                  F(9.5f, FontStyle.Bold),
                  showSteam ? Color.FromArgb(120, 210, 140) : Color.FromArgb(230, 120, 110),
                  x + 8, y + 60);

                // ใบแรกคือใบที่ใช้อยู่
                if (i == 0)
                {
                    Stroke(g, WinLine, x + 8, y + 92, w - 16, 24, 4, 1);
                    TC(g, "ACTIVE LICENSE", F(8, FontStyle.Bold), TxtMute,
                       new RectangleF(x + 8, y + 92, w - 16, 24));
                }
                else
                {
                    Fill(g, Pink, x + 8, y + 92, w - 16, 24, 4);
                    TC(g, "SET AS DEFAULT", F(8.5f, FontStyle.Bold), Color.White,
                       new RectangleF(x + 8, y + 92, w - 16, 24));

                    // With hasSteam, only the second card's button is called out. The first card's
                    // button is an outline labelled as the active one and is never highlighted.
                    if (hasSteam)
                        Highlight(g, x + 8, y + 92, w - 16, 24, pulse, "เลือกใบที่มี steam: แล้วกด", 182, 32);
                }
            }

            // Without Steam, both N/A values are framed. The first frame has no tag, so the two
            // frames share the single tag pinned at (150, 32).
            if (!hasSteam)
            {
                Highlight(g, 20, 98, 140, 34, pulse, null);
                Highlight(g, 176, 98, 140, 34, pulse, "ทุกใบเป็น N/A = ยังไม่เห็น Steam", 150, 32);
            }
        }

        // กล่องผลลัพธ์ สำเร็จ=เขียว ล้มเหลว=แดง
        private static void Modal(Graphics g, float pulse, bool ok)
        {
            Fill(g, Color.FromArgb(16, 17, 22), .5f, .5f, W - 1, H - 1, 8);

            // dx = 37 centres the 260-wide box ((334 − 260) / 2). The icon, title and OKAY button
            // are all centred on x ≈ 167, the canvas midline.
            float dx = 37, dy = 22, dw = 260, dh = 152;
            Fill(g, Color.FromArgb(30, 32, 40), dx, dy, dw, dh, 8);
            Fill(g, ok ? Color.FromArgb(45, 190, 90) : Color.FromArgb(220, 50, 50), dx, dy, dw, 4, 2);

            var col = ok ? Color.FromArgb(70, 210, 110) : Color.FromArgb(235, 70, 70);
            using (var pen = new Pen(col, 3.5f)
                   { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
            {
                // Success draws a three-point check mark. Failure draws a triangle with a short
                // vertical stroke, all with round caps and joins at 3.5 px.
                if (ok)
                    g.DrawLines(pen, new[] {
                        new PointF(155, 50), new PointF(164, 60), new PointF(180, 40) });
                else
                {
                    g.DrawPolygon(pen, new[] {
                        new PointF(167, 36), new PointF(182, 62), new PointF(152, 62) });
                    g.DrawLine(pen, 167, 45, 167, 53);
                }
            }

            TC(g, ok ? "License ID Change Confirmed" : "License ID Change Failed",
               F(12.5f, FontStyle.Bold), Txt, new RectangleF(dx, 72, dw, 22));

            TC(g, ok ? "Please restart your client" : "License ID change failed. Please try again.",
               F(8.5f), TxtDim, new RectangleF(dx, 96, dw, 16));

            // The button spans 137..197, centred on the midline. It is highlighted only on
            // success, and without a tag.
            Fill(g, Pink, 137, 128, 60, 24, 4);
            TC(g, "OKAY", F(9, FontStyle.Bold), Color.White, new RectangleF(137, 128, 60, 24));

            if (ok) Highlight(g, 137, 128, 60, 24, pulse, null);
        }

        // ช่องแอปเรียงแถว พร้อมเครื่องหมายถูก/กากบาท
        private static void Tiles(Graphics g, float pulse, string[] names, string[] caps, int[] marks)
        {
            Fill(g, Color.FromArgb(16, 17, 22), .5f, .5f, W - 1, H - 1, 8);

            // names, caps and marks are indexed together, so caps and marks must have at least as
            // many entries as names.
            int n = names.Length;
            // The tiles are spread so that all gaps, including the two outer margins, are equal.
            // For n = 3, gap = (334 − 234) / 4 = 25 and tiles start at 25, 128 and 231; for n = 2,
            // gap ≈ 59.3.
            float w = 78, gap = (W - n * w) / (n + 1);
            for (int i = 0; i < n; i++)
            {
                float x = gap + i * (w + gap), y = 50;
                Fill(g, Color.FromArgb(32, 32, 40), x, y, w, 78, 10);
                Stroke(g, WinLine, x, y, w, 78, 10, 1);
                // Names longer than 8 characters, such as the 12-character server name, drop from
                // 12 px to 9 px to fit the 78 px tile.
                TC(g, names[i], F(names[i].Length > 8 ? 9 : 12, FontStyle.Bold),
                   Txt, new RectangleF(x, y, w, 78));

                // ป้ายมุมขวาบน 1=ถูก(เขียว) อื่น=กากบาท(แดง)
                float bx = x + w - 14, by = y - 8;
                // A mark of exactly 1 gives a green check badge and caption colour. Any other
                // value, as with the 2s passed from Draw, gives a red cross.
                var col = marks[i] == 1 ? Color.FromArgb(60, 190, 100) : Color.FromArgb(225, 60, 60);
                using (var b = new SolidBrush(col)) g.FillEllipse(b, bx, by, 22, 22);
                using (var pen = new Pen(Color.White, 2.4f)
                       { StartCap = LineCap.Round, EndCap = LineCap.Round })
                {
                    if (marks[i] == 1)
                        g.DrawLines(pen, new[] {
                            new PointF(bx+6, by+11), new PointF(bx+10, by+15), new PointF(bx+16, by+7) });
                    else
                    {
                        g.DrawLine(pen, bx+7, by+7, bx+15, by+15);
                        g.DrawLine(pen, bx+15, by+7, bx+7, by+15);
                    }
                }

                // captions
                TC(g, caps[i], F(10, FontStyle.Bold),
                   marks[i] == 1 ? Color.FromArgb(140, 215, 170) : Color.FromArgb(255, 150, 140),
                   new RectangleF(x - 10, y + 88, w + 20, 18));
            }

            // ลูกศรระหว่างช่อง
            for (int i = 0; i < n - 1; i++)
            {
                // Each arrow is centred in the gap to the right of tile i, so there are n − 1
                // arrows and a single tile gets none.
                float x = gap + i * (w + gap) + w;
                TC(g, "→", F(16), TxtDim, new RectangleF(x, 76, gap, 26));
            }
        }

        // Windows Settings > Date & time
        private static void WinTime(Graphics g, float pulse)
        {
            // พื้นหลังสว่างแบบหน้า Settings
            Fill(g, Color.FromArgb(243, 243, 243), .5f, .5f, W - 1, H - 1, 8);
            Color text = Color.FromArgb(25, 25, 25), dim = Color.FromArgb(95, 95, 95);

            T(g, "Settings  ·  Time & language  ›  Date & time", F(9), dim, 12, 8);
            T(g, "Date & time", F(14, FontStyle.Bold), text, 12, 24);

            // 3 แถว
            string[] rows = { "Set time automatically", "Time zone", "Sync now" };
            for (int i = 0; i < rows.Length; i++)
            {
                // The rows are 38 px high on a 44 px step, starting at y = 52, which puts them at
                // 52, 96 and 140. The switch, time-zone box and Sync button sit inside those rows.
                float y = 52 + i * 44;
                Fill(g, Color.White, 12, y, 310, 38, 5);
                T(g, rows[i], F(10), text, 22, y + 12);
            }
            // สวิทช์ On
            Fill(g, Color.FromArgb(0, 95, 184), 268, 63, 34, 16, 8);
            using (var b = new SolidBrush(Color.White))
                g.FillEllipse(b, 287, 66, 10, 10);
            T(g, "On", F(9), text, 246, 64);

            // ช่อง time zone + ปุ่ม Sync now
            Stroke(g, Color.FromArgb(180, 180, 180), 110, 104, 200, 22, 4, 1);
            T(g, "(UTC+07:00) Bangkok, Hanoi, Jakarta", F(9), text, 116, 109);
            Fill(g, Color.FromArgb(225, 225, 225), 248, 148, 62, 22, 4);
            TC(g, "Sync now", F(9), text, new RectangleF(248, 148, 62, 22));

            // One frame surrounds the time-zone box, and its tag is pinned to (96, 152), to the
            // left of the Sync button in the third row.
            Highlight(g, 106, 100, 208, 30, pulse, "โปรแกรมตั้งให้ทั้ง 3 อย่าง", 96, 152);
        }

        // Rockstar Games Launcher แสดงข้อผิดพลาดตอนล็อกอิน
        private static void RsError(Graphics g)
        {
            Window(g, "Rockstar Games Launcher");

            Fill(g, Color.FromArgb(190, 18, 18), 30, 32, 274, 30, 3);
            T(g, "Sorry, we are unable to handle your request at this time.",
              F(9), Color.White, 38, 41);
            Fill(g, Color.FromArgb(120, 10, 10), 30, 62, 274, 14, 0);

            // กล่อง sign-in
            Fill(g, Color.White, 30, 84, 274, 100, 3);
            T(g, "Sign In", F(13, FontStyle.Bold), Color.FromArgb(60, 60, 60), 42, 92);
            Stroke(g, Color.FromArgb(200,200,200), 42, 116, 250, 20, 3, 1);
            Stroke(g, Color.FromArgb(200,200,200), 42, 142, 250, 20, 3, 1);
            Fill(g, Color.FromArgb(252, 175, 23), 232, 166, 60, 14, 2);
        }

        // Rockstar Games Launcher หน้าเลือกภาษา
        private static void RsLang(Graphics g, float pulse)
        {
            Window(g, "Rockstar Games Launcher  ·  Language select");
            string[] lang = { "ENGLISH", "ESPAÑOL", "FRANÇAIS", "DEUTSCH",
                              "ITALIANO", "POLSKI",  "PORTUGUÊS", "MEXICO" };
            for (int i = 0; i < lang.Length; i++)
            {
                // Eight entries are laid out four per row: i % 4 picks the column at a 78 px step,
                // and i / 4 picks the row at a 34 px step. Index 3 lands at (248, 40), the cell
                // that gets the orange border and the call-out frame.
                float x = 14 + (i % 4) * 78, y = 40 + (i / 4) * 34;

                // ช่องที่ 4 ขอบส้ม = ภาษาที่เลือก
                Stroke(g, i == 3 ? Color.FromArgb(252, 175, 23) : WinLine, x, y, 72, 26, 2, 1.2f);
                TC(g, lang[i], F(8.5f, FontStyle.Bold),
                   i == 3 ? Txt : TxtDim, new RectangleF(x, y, 72, 26));
            }

            // วงภาษาที่เลือก + ปุ่ม CONTINUE
            Highlight(g, 248, 40, 72, 26, pulse, "เลือกภาษาที่ไม่เคยใช้", 150, 112);
            Pill(g, 250, 162, 70, 22, Color.White, Color.FromArgb(20, 20, 20), "CONTINUE", false);
        }

        // ขั้นตอน เปิด VPN > ล็อกอิน Rockstar > ปิด VPN
        private static void Vpn(Graphics g, float pulse)
        {
            Fill(g, Color.FromArgb(16, 17, 22), .5f, .5f, W - 1, H - 1, 8);

            string[] t = { "1. เปิด VPN", "2. ล็อกอิน Rockstar", "3. ปิด VPN" };
            for (int i = 0; i < 3; i++)
            {
                float x = 14 + i * 108, y = 42;
                Fill(g, Color.FromArgb(32, 32, 40), x, y, 92, 92, 10);

                // Only the first card's switch is on, shown green with its knob to the right. The
                // third card shows it grey with the knob to the left. The middle card draws a
                // checkbox instead of a switch.
                bool on = i == 0; // ช่องแรกเปิด ช่องสุดท้ายปิด
                if (i == 1)
                {
                    // Auto Sign In + เช็ก
                    TC(g, "Rockstar", F(11, FontStyle.Bold), Txt, new RectangleF(x, y + 18, 92, 20));
                    Stroke(g, Color.FromArgb(140, 215, 170), x + 14, y + 52, 12, 12, 2, 1.5f);
                    using (var p = new Pen(Color.FromArgb(140,215,170), 2))
                        g.DrawLines(p, new[] { new PointF(x+16,y+58), new PointF(x+19,y+61), new PointF(x+24,y+54) });
                    T(g, "Auto Sign In", F(8.5f), Txt, x + 30, y + 52);
                }
                else
                {
                    TC(g, "VPN", F(12, FontStyle.Bold), Txt, new RectangleF(x, y + 16, 92, 22));
                    // สวิตช์
                    Fill(g, on ? Color.FromArgb(60, 190, 100) : Color.FromArgb(80, 80, 90),
                         x + 26, y + 52, 40, 20, 10);
                    using (var b = new SolidBrush(Color.White))
                        g.FillEllipse(b, on ? x + 48 : x + 28, y + 54, 16, 16);
                }

                TC(g, t[i], F(9.5f, FontStyle.Bold), Txt, new RectangleF(x - 6, y + 100, 104, 18));
            }

            // วงช่องปิด VPN
            Highlight(g, 228, 42, 92, 92, pulse, "ปิดก่อนเข้าเซิร์ฟ");
        }

        // เมนูคลิกขวาที่ FiveM ห้ามใช้ Run as administrator
        private static void NoAdmin(Graphics g)
        {
            Fill(g, Color.FromArgb(16, 17, 22), .5f, .5f, W - 1, H - 1, 8);

            // ไอคอน FiveM
            Fill(g, Color.FromArgb(32, 32, 40), 24, 46, 72, 72, 10);
            TC(g, "FiveM", F(12, FontStyle.Bold), Txt, new RectangleF(24, 46, 72, 72));

            T(g, "คลิกขวา", F(9), TxtDim, 36, 124);

            // เมนู right-click
            Fill(g, Color.FromArgb(43, 43, 48), 130, 30, 180, 136, 6);
            string[] m = { "Open", "Run as administrator", "Open file location", "Pin to Start", "Properties" };
            // The second menu item gets the bright text colour. The red line at y = 73 runs across
            // that item (text top at 42 + 25 = 67), striking it through.
            for (int i = 0; i < m.Length; i++)
                T(g, m[i], F(10), i == 1 ? Txt : TxtDim, 146, 42 + i * 25);

            using (var pen = new Pen(Color.FromArgb(240, 70, 70), 2.5f))
                g.DrawLine(pen, 140, 73, 296, 73);

            Fill(g, Color.FromArgb(225, 60, 60), 196, 170, 118, 18, 9);
            TC(g, "ห้ามกดอันนี้", F(9, FontStyle.Bold), Color.White,
               new RectangleF(196, 170, 118, 18));
        }

        // ------------------------------------------ แจ้งปัญหาใน Discord

        private static void Discord(Graphics g, float pulse)
        {
            Fill(g, Color.FromArgb(49, 51, 56), .5f, .5f, W - 1, H - 1, 8);

            // แถบ server list
            Fill(g, Color.FromArgb(30, 31, 34), .5f, .5f, 70, H - 1, 8);
            using (var b = new SolidBrush(Color.FromArgb(88, 101, 242)))
                g.FillEllipse(b, 18, 16, 34, 34);

            // ห้องแจ้งปัญหา + ข้อความตัวอย่าง
            T(g, "# แจ้งปัญหา", F(10.5f, FontStyle.Bold), Txt, 84, 14);

            // The example message bubble at (84, 46, 236, 46) is the same rectangle that the
            // Highlight at the end of this method frames.
            Fill(g, Color.FromArgb(64, 66, 72), 84, 46, 236, 46, 8);
            T(g, "ขึ้นไม่พบ Steam ลองครบแล้ว", F(9.5f), Txt, 94, 54);
            T(g, "แนบรูปหน้า Settings > Account", F(9), TxtDim, 94, 72);

            Fill(g, Color.FromArgb(56, 58, 64), 84, 160, 236, 24, 6);
            T(g, "discord.gg/northharbor", F(9), TxtDim, 94, 166);

            Highlight(g, 84, 46, 236, 46, pulse, "บอกว่าลองอะไรไปแล้ว + แนบรูป");
        }

        // ปุ่มสีครีมของโปรแกรมนี้
        private static void Tool(Graphics g, float pulse)
        {
            Fill(g, Color.FromArgb(8, 8, 11), .5f, .5f, W - 1, H - 1, 8);
            Stroke(g, WinLine, .5f, .5f, W - 1, H - 1, 8, 1);
            T(g, "NORTH HARBOR  ·  ตัวช่วยแก้ FiveM", F(9), TxtDim, 12, 8);

            Fill(g, Color.FromArgb(221, 214, 198), 16, 40, 302, 52, 10);
            T(g, "ปุ่มสีครีมด้านล่างขวา", F(13, FontStyle.Bold), Color.FromArgb(20, 19, 23), 30, 50);
            T(g, "กดแล้วโปรแกรมทำให้เอง", F(9),  Color.FromArgb(74, 70, 62),           30, 72);

            // A null tag draws only the pulsing frame around the cream panel, because the panel's
            // own text already carries the instruction.
            Highlight(g, 16, 40, 302, 52, pulse, null);
        }
    }
}
