/*
 * Paints context menus in the palette when set as their Renderer. It draws a dark fill with a gold
 * border, a brown band under the hovered item, light-gold text for hovered or checked items, and a
 * gold diamond in place of the check mark. Only the text override calls the base painting.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InterfaceDA
{
    /// <summary>
    /// Rendu des menus déroulants : fond sombre, liseré doré, et à la place
    /// du "v" les cases cochées sont des losanges dorés.
    /// </summary>
    public class RenduMenuDA : ToolStripRenderer
    {
        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (SolidBrush b = new SolidBrush(Style.Argent(18, 14, 10)))
            {
                e.Graphics.FillRectangle(b, e.AffectedBounds);
            }
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            // Uses the strip's own size rather than the affected bounds. The −1 keeps the right
            // and bottom lines inside the strip.
            Rectangle r = new Rectangle(0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
            using (Pen p = new Pen(Style.Or, 1))
            {
                e.Graphics.DrawRectangle(p, r);
            }
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Only the hovered item gets a band, and the base highlight is never drawn.
            if (!e.Item.Selected)
            {
                return;
            }
            Rectangle r = new Rectangle(2, 0, e.Item.Width - 4, e.Item.Height);
            using (SolidBrush b = new SolidBrush(Style.Argent(70, 52, 24)))
            {
                e.Graphics.FillRectangle(b, r);
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            ToolStripMenuItem item = e.Item as ToolStripMenuItem;
            e.TextColor = item != null && item.Checked ? Style.OrClair
                : (e.Item.Selected ? Style.OrClair : Style.Texte);
            base.OnRenderItemText(e);
        }

        /// <summary>Losange doré à la place du "v" de la case cochée.</summary>
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle zone = e.ImageRectangle;
            // The base check glyph is not drawn. Instead, a diamond with a half-diagonal of 4 is
            // centred in the check area.
            Style.Losange(e.Graphics, zone.X + zone.Width / 2f, zone.Y + zone.Height / 2f, 4f, Style.Or);
        }
    }
}
