/*
 * Tests the InterfaceDA controls by painting each one into a bitmap through its protected OnPaint,
 * called with Pilote.Appeler. The resulting pixel strings are then compared across states. Mouse
 * and click handlers are invoked the same way, with no message loop running, so every state change
 * comes from these direct calls. The check box, drop-down and slider tests count change events to
 * show which assignments raise them. The menu renderer test reads fixed pixels against the Style
 * palette.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using InterfaceDA;
using Xunit;

namespace Tests
{
    public class InterfaceDATests
    {
        /// <summary>
        /// Paints the control at its current size onto a new bitmap owned by the caller.
        /// </summary>
        private static Bitmap Dessin(Control c)
        {
            Bitmap b = new Bitmap(c.Width, c.Height);
            using (Graphics g = Graphics.FromImage(b)) { Pilote.Appeler(c, "OnPaint", new PaintEventArgs(g, c.ClientRectangle)); }
            return b;
        }

        /// <summary>
        /// Writes every pixel's ARGB value column by column, so two renderings give equal strings
        /// only when they match pixel for pixel.
        /// </summary>
        private static string Pixels(Control c)
        {
            Bitmap b = Dessin(c);
            StringBuilder sb = new StringBuilder();
            for (int x = 0; x < b.Width; x++)
            {
                for (int y = 0; y < b.Height; y++) { sb.Append(b.GetPixel(x, y).ToArgb()).Append(','); }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders a selected 40×28 flag button and samples one pixel, so each flag's colours can
        /// be checked at a known spot.
        /// </summary>
        private static Color Drapeau(string pays, int x, int y)
        {
            return Dessin(new BoutonDA { Genre = GenreBouton.Drapeau, Pays = pays, Choisi = true, Size = new Size(40, 28) }).GetPixel(x, y);
        }

        [Fact]
        public void BoutonDA_ChaqueLookEtChaqueEtat()
        {
            foreach (GenreBouton genre in Enum.GetValues(typeof(GenreBouton)))
            {
                BoutonDA b = new BoutonDA { Genre = genre, Text = "Ok", Symbole = "x", Pays = "fr", Size = new Size(60, 30) };
                string repos = Pixels(b);
                // Genre 9 is cast from an integer. Its drawing must differ from the resting
                // drawing of every defined genre.
                Assert.NotEqual(Pixels(new BoutonDA { Genre = (GenreBouton) 9, Size = b.Size }), repos);
                Pilote.Appeler(b, "OnMouseEnter", EventArgs.Empty);
                string survol = Pixels(b);
                Pilote.Appeler(b, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                string appui = Pixels(b);
                Pilote.Appeler(b, "OnMouseLeave", EventArgs.Empty);
                // Leaving after a press must restore the resting drawing exactly, so the pressed
                // look does not persist once the pointer is gone.
                Assert.Equal(repos, Pixels(b));
                b.Choisi = true;
                string choisi = Pixels(b);
                // Resting, hover and pressed drawings must all differ. The selected drawing must
                // equal the pressed one for every genre except Sombre.
                Assert.Equal(3, new[] { repos, survol, appui }.Distinct().Count());
                Assert.NotEqual(repos, choisi);
                Assert.Equal(genre == GenreBouton.Sombre, choisi != appui);
                b.Choisi = false;
                b.Enabled = false;
                string inactif = Pixels(b);
                // Only Dore, Sombre and Choix must look different when disabled; other genres draw
                // as at rest. Hovering a disabled button must change nothing.
                Assert.Equal(genre == GenreBouton.Dore || genre == GenreBouton.Sombre || genre == GenreBouton.Choix, inactif != repos);
                Pilote.Appeler(b, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(inactif, Pixels(b));
            }
            // Fixed pixels are checked: the fr flag at x 5, de at y 5, and es and en at the centre
            // (20, 14). A null country must draw like en.
            Assert.Equal(Color.FromArgb(0, 85, 164).ToArgb(), Drapeau("fr", 5, 14).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Drapeau("de", 20, 5).ToArgb());
            Assert.Equal(Color.FromArgb(241, 191, 0).ToArgb(), Drapeau("es", 20, 14).ToArgb());
            Assert.Equal(Color.FromArgb(200, 16, 46).ToArgb(), Drapeau("en", 20, 14).ToArgb());
            Assert.Equal(Drapeau("en", 8, 4), Drapeau(null, 8, 4));
        }

        [Fact]
        public void CaseDA_LeClicBascule()
        {
            // One click must set Coche and raise CocheChange once. Assigning Coche from code
            // raises no event.
            CaseDA c = new CaseDA();
            int changements = 0;
            c.CocheChange += (s, e) => changements++;
            Pilote.Appeler(c, "OnClick", EventArgs.Empty);
            Assert.True(c.Coche);
            Assert.Equal(1, changements);
            c.Coche = false;
            Assert.Equal(1, changements);
        }

        [Fact]
        public void ChoixDA_LibellesEtMenu()
        {
            ChoixDA c = new ChoixDA();
            int changements = 0;
            c.ChoixChange += (s, e) => changements++;
            c.DefinirLibelles(new[] { "Facile", "Normal", "Difficile" });
            c.Index = 2;
            // Replacing the labels keeps Index 2 and shows the new third label. A menu click then
            // changes Index, moves the check mark and raises ChoixChange, which setting Index in
            // code does not.
            c.DefinirLibelles(new[] { "Easy", "Normal", "Hard" });
            Assert.Equal("Hard", c.Text);
            ToolStripItemCollection items = Pilote.Champ<ContextMenuStrip>(c, "menu").Items;
            items[1].PerformClick();
            Assert.Equal(1, c.Index);
            Assert.Equal("Normal", c.Text);
            Assert.Equal(new[] { false, true, false }, items.Cast<ToolStripMenuItem>().Select(i => i.Checked));
            Assert.Equal(1, changements);
            c.Index = 2;
            // With fewer labels than Index 2 needs, Index falls back to -1 and Text to an empty
            // string, again without an event.
            c.DefinirLibelles(new[] { "Un", "Deux" });
            Assert.Equal(-1, c.Index);
            Assert.Equal("", c.Text);
            Assert.Equal(1, changements);
        }

        [Fact]
        public void CurseurDA_BornesEtGlisser()
        {
            // Width 118 fixes the scale: with bounds 0..10, a press at x 59, half the width, gives
            // 5.
            CurseurDA c = new CurseurDA { Width = 118 };
            int changements = 0;
            c.ValeurChange += (s, e) => changements++;
            // The value 12 is clamped to 10, then narrowing to 0..4 clamps it to 4. Widening again
            // leaves 4, so these two changes are the only ones counted.
            c.Valeur = 12;
            Assert.Equal(10, c.Valeur);
            c.DefinirBornes(0, 4);
            Assert.Equal(4, c.Valeur);
            c.DefinirBornes(0, 10);
            Assert.Equal(2, changements);
            Pilote.Appeler(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 59, 5, 0));
            Assert.Equal(5, c.Valeur);
            // Dragging past the right edge stops at 10. The second move to x 300 keeps 10 and
            // raises nothing, leaving four changes in all (the press 4→5 and the first move 5→10).
            Pilote.Appeler(c, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 200, 5, 0));
            Pilote.Appeler(c, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 300, 5, 0));
            Assert.Equal(10, c.Valeur);
            Assert.Equal(4, changements);
            Pilote.Appeler(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 300, 5, 0));
            // After release, a move with no button pressed must leave the value alone.
            Pilote.Appeler(c, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 0, 5, 0));
            Assert.Equal(10, c.Valeur);
        }

        [Fact]
        public void RenduMenuDA_EtPalette()
        {
            // Background, border and the check mark of a checked item are drawn on a 40×30 bitmap.
            // The corner must be Style.Or, pixel (2, 2) the background shade, and (12, 12) inside
            // the check box Style.Or again.
            ContextMenuStrip menu = new ContextMenuStrip { Renderer = new RenduMenuDA() };
            ToolStripMenuItem item = new ToolStripMenuItem("Un") { Checked = true };
            menu.Items.Add(item);
            Bitmap b = new Bitmap(40, 30);
            using (Graphics g = Graphics.FromImage(b))
            {
                menu.Renderer.DrawToolStripBackground(new ToolStripRenderEventArgs(g, menu));
                menu.Renderer.DrawToolStripBorder(new ToolStripRenderEventArgs(g, menu));
                menu.Renderer.DrawItemCheck(new ToolStripItemImageRenderEventArgs(g, item, new Rectangle(4, 4, 16, 16)));
            }
            Assert.Equal(Style.Or.ToArgb(), b.GetPixel(0, 0).ToArgb());
            Assert.Equal(Style.Argent(18, 14, 10).ToArgb(), b.GetPixel(2, 2).ToArgb());
            Assert.Equal(Style.Or.ToArgb(), b.GetPixel(12, 12).ToArgb());
            // Style.Argent with three equal components returns that colour unchanged. Style.Or
            // must lie within one unit of (177, 191, 211) on each channel.
            Assert.Equal(Color.FromArgb(10, 10, 10), Style.Argent(10, 10, 10));
            Assert.InRange(Style.Or.R, 176, 178);
            Assert.InRange(Style.Or.G, 190, 192);
            Assert.InRange(Style.Or.B, 210, 212);
        }
    }
}
