/*
 * A custom-painted toggle control. A click flips the checked state, raises CocheChange and
 * repaints. Mouse enter and leave set a hover flag, which the paint step reads to change the
 * border and text colours. Painting draws a fixed 16-pixel box, centred vertically at the left
 * edge, with Text to its right.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InterfaceDA
{
    public class CaseDA : Control
    {
        bool coche;
        bool survol;

        public event EventHandler CocheChange;

        public CaseDA()
        {
            // Double buffering, with all painting done in WM_PAINT, stops flicker from the
            // frequent Invalidate calls. SupportsTransparentBackColor must be set before BackColor
            // can be Transparent.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
        }

        public bool Coche
        {
            get
            {
                return coche;
            }
            set
            {
                // Setting this property does not raise CocheChange; only a click does.
                coche = value;
                Invalidate();
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            survol = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            survol = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Goes through the property, so the repaint is queued before handlers run.
            Coche = !coche;
            if (CocheChange != null)
            {
                CocheChange(this, EventArgs.Empty);
            }

            base.OnClick(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // The second of two quick clicks arrives as a double-click: it flips the box like a click.
            OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            int taille = 16;
            // Example: Height 24 puts the box at y 4 to 20. A height below 16 gives a negative y,
            // and the top of the box is clipped.
            Rectangle r = new Rectangle(0, (Height - taille) / 2, taille, taille);

            using (SolidBrush b = new SolidBrush(Style.Argent(0x0E, 0x0B, 0x08)))
            {
                g.FillRectangle(b, r);
            }

            using (Pen p = new Pen(survol ? Style.OrClair : Style.Or, 1f))
            {
                g.DrawRectangle(p, r);
            }

            if (coche)
            {
                Style.Losange(g, r.X + taille / 2f, r.Y + taille / 2f, 5f, Style.OrClair);
            }

            // Text starts 8 pixels past the box and fills the remaining width.
            TextRenderer.DrawText(g, Text, Font,
                new Rectangle(taille + 8, 0, Width - taille - 8, Height),
                survol ? Style.OrClair : Style.Texte,
                TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
        }
    }
}
