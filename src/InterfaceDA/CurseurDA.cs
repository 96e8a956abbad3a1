/*
 * A custom-painted horizontal slider holding an integer from minimum to maximum, 0 to 10 by
 * default. Every write goes through the Valeur setter, which clamps the value, skips unchanged
 * values, repaints and raises ValeurChange. A left press starts a drag, and each press or move
 * maps the pointer x to a value through Placer. Releasing any button ends the drag. Painting maps
 * the value back onto a track inset by Marge on each side.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InterfaceDA
{
    public class CurseurDA : Control
    {
        int minimum;
        int maximum = 10;
        int valeur;
        bool glisse;
        bool survol;

        public event EventHandler ValeurChange;

        public CurseurDA()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
        }

        public void DefinirBornes(int min, int max)
        {
            minimum = min;
            // Keeps the range at least one wide, so the division in OnPaint never divides by zero.
            // Reassigning Valeur then clamps the current value into the new range and raises
            // ValeurChange if it moved.
            maximum = Math.Max(min + 1, max);
            Valeur = valeur;
        }

        public int Valeur
        {
            get
            {
                return valeur;
            }
            set
            {
                int v = Math.Max(minimum, Math.Min(maximum, value));
                // Returning early here means dragging within one step raises no repeated events.
                if (v == valeur)
                {
                    return;
                }

                valeur = v;
                Invalidate();
                if (ValeurChange != null)
                {
                    ValeurChange(this, EventArgs.Empty);
                }
            }
        }

        int Marge
        {
            get
            {
                return 9;
            }
        }

        void Placer(int x)
        {
            // Example: Width 118 gives a 100-pixel track, and x 59 gives a fraction of 0.5, so the
            // default range yields 5. Points outside the track clamp to 0 or 1. Math.Round sends
            // halves to even, so 2.5 becomes 2.
            float fraction = (float)(x - Marge) / Math.Max(1, Width - 2 * Marge);
            Valeur = minimum + (int)Math.Round(Math.Max(0f, Math.Min(1f, fraction)) * (maximum - minimum));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                glisse = true;
                Placer(e.X);
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (glisse)
            {
                Placer(e.X);
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            glisse = false;
            base.OnMouseUp(e);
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

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            int centre = Height / 2;
            Rectangle rail = new Rectangle(Marge, centre - 3, Width - 2 * Marge, 6);

            using (SolidBrush b = new SolidBrush(Style.Argent(0x06, 0x05, 0x04)))
            {
                g.FillRectangle(b, rail);
            }

            float fraction = (float)(valeur - minimum) / (maximum - minimum);
            // The fill sits one pixel inside the border, hence rail.Width - 2.
            int largeurRemplie = (int)((rail.Width - 2) * fraction);
            if (largeurRemplie > 0)
            {
                using (LinearGradientBrush degrade = new LinearGradientBrush(rail, Style.OrClair, Style.OrSombre, 90f))
                {
                    g.FillRectangle(degrade, rail.X + 1, rail.Y + 1, largeurRemplie, rail.Height - 2);
                }
            }

            using (Pen p = new Pen(Style.Bronze, 1f))
            {
                g.DrawRectangle(p, rail);
            }

            // The handle is placed on the full track width, so at the maximum it sits on the right
            // border, while the fill stops one pixel short.
            float xCurseur = rail.X + rail.Width * fraction;
            Style.Losange(g, xCurseur, centre, 9f, Style.Argent(0x1C, 0x14, 0x09));
            // The smaller second call paints over the larger first one and leaves a 1.5-unit rim.
            // The inner colour switches to OrClair while the pointer hovers or drags.
            Style.Losange(g, xCurseur, centre, 7.5f, survol || glisse ? Style.OrClair : Style.Or);
        }
    }
}
