/*
 * Paints one step of a Problem's fix wizard on a rounded panel: the title, a step counter, a row
 * of progress dots, an optional picture, then a numbered badge with wrapped instruction text and
 * an optional warning note. Index picks the step from P.Steps and must be in range whenever P is
 * set. Pulse is passed through to the picture drawing. The fonts are static and shared by every
 * instance, and Reload rebuilds them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TellaLio
{

// The fix wizard body: step number, instruction text and a matching visual above it.
public class Wizard : Surface
{
    static Font
        fT = Theme.F(12.5, FontStyle.Bold),
        fStep = Theme.F(8.5),
        fText = Theme.F(12),
        fNote = Theme.F(10),
        fNum = Theme.F(9, FontStyle.Bold, "Segoe UI");

    public static void Reload()
    {
        fT = Theme.F(12.5, FontStyle.Bold); fStep = Theme.F(8.5);
        fText = Theme.F(10.5); fNote = Theme.F(9);
        fNum = Theme.F(9, FontStyle.Bold, "Segoe UI");
    }

    public Problem P;
    public int Index;
    public float Pulse;
    public CButton BtnAct, BtnPrev, BtnNext;

    // visual area
    public Rectangle PicRect
    {
        get { return new Rectangle(Theme.Px(18), Theme.Px(70), Width - Theme.Px(36), Theme.Px(196)); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = Prep(e);
        // The half-pixel offset keeps the 1px border stroke on whole pixels.
        RectangleF frame = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
        Theme.FillRR(g, Theme.Panel, frame, Theme.Px(14));
        Theme.StrokeRR(g, Theme.Line, frame, Theme.Px(14), 1f);
        // With no problem set, only the empty frame is drawn.
        if (P == null) return;
        PStep st = P.Steps[Index];
        const int padx = 18;
        int cw = Width - Theme.Px(padx + padx);
        Theme.TextIn(g, P.Title, fT, Theme.Ink, new Rectangle(Theme.Px(padx), Theme.Px(14), cw, Theme.Px(26)));
        Theme.Text(g, "ขั้นที่ " + (Index + 1) + " จาก " + P.Steps.Count, fStep, Theme.Dim, Theme.Px(padx), Theme.Px(44));
        float dw = Theme.Px(7), gap = Theme.Px(5);
        // Right-aligns the dots so the last one ends at the right padding; with 3 steps at unit
        // scale the row is 3*(7+5)-5 = 31 wide, so x = Width-18-31.
        float x = Width - Theme.Px(padx) - P.Steps.Count * (dw + gap) + gap;
        for (int i = 0; i < P.Steps.Count; i++)
        {
            // Current step uses the accent colour, finished steps the muted colour and later steps
            // the line colour.
            using (SolidBrush b = new SolidBrush(i == Index ? Theme.Acc : (i < Index ? Theme.Mute : Theme.Line)))
                g.FillEllipse(b, x + i * (dw + gap), Theme.Px(47), dw, dw);
        }
        int y;
        if (st.Pic != null)
        {
            Rectangle pr = PicRect;
            // A failing picture is logged with its name and the error, and a failing log write is
            // ignored, so the text below still paints.
            try { Mocks.Draw(g, st.Pic, pr, Pulse); } catch (Exception ex)
            { try { System.IO.File.AppendAllText(Env.LogFile, "MOCK " + st.Pic + " " + ex.Message + Environment.NewLine); } catch { } }
            y = pr.Bottom + Theme.Px(14);
        }
        else
        {
            y = Theme.Px(74);
        }
        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        float bsz = Theme.Px(24);
        Theme.CircleNum(g, (Index + 1).ToString(), Theme.Px(padx), y, bsz, Theme.Acc, Theme.AccInk, fNum);
        // Text is indented past the 24px badge, and WrapText's returned bottom plus 10px becomes
        // the note's top.
        y = Theme.WrapText(g, st.Text, fText, Theme.Ink, Theme.Px(padx) + Theme.Px(34), y + Theme.Px(1), cw - Theme.Px(34)) + Theme.Px(10);
        if (st.Note != null)
            Theme.WrapText(g, st.Note, fNote, Theme.Warn, Theme.Px(padx) + Theme.Px(34), y, cw - Theme.Px(34));
    }
    
}
}
