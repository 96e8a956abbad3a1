/*
 * Draws a fully custom button in one of six looks, chosen by Genre and built from Style's palette
 * and helpers. The mouse handlers keep two flags, hover and pressed, and request a repaint. Etat
 * combines those flags with Enabled and Choisi into level 0 (idle or disabled), 1 (hover) or 2
 * (pressed or chosen), and each drawing method maps that level to its own colours. Genre, Choisi,
 * Pays and Symbole are plain fields, so changing them does not trigger a repaint; the caller must
 * call Invalidate.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InterfaceDA
{
    /// <summary>
    /// Motif de dessin du bouton.
    /// </summary>
    public enum GenreBouton
    {
        /// <summary>Bouton doré : navigation et actions principales (JOUER).</summary>
        Dore,
        /// <summary>Bouton sombre : actions secondaires (Aide, Tuto, Image de fond…).</summary>
        Sombre,
        /// <summary>Petit bouton carré des fenêtres (Reglages avancés, Changer de joueur).</summary>
        Icone,
        /// <summary>Petit bouton carré du sélecteur de langue (drapeaux).</summary>
        Drapeau,
        /// <summary>Liste déroulante fermée : le libellé centré, une pointe dorée en dessous.</summary>
        Liste,
        /// <summary>Case à choix (Difficulté) : encadré doré, pointe à droite, bascule en liste.</summary>
        Choix
    }

    /// <summary>
    /// Bouton entièrement dessiné (aucune image, aucun bouton Windows natif en vue).
    /// </summary>
    public class BoutonDA : Control
    {
        public GenreBouton Genre = GenreBouton.Sombre;

        /// <summary>Bouton "verrouillé" (case à cocher cochée) : bordure or vif + motif doré.</summary>
        public bool Choisi;

        /// <summary>Code du drapeau ("fr", "de", ...), hors de ceux-ci : Royaume-Uni.</summary>
        public string Pays;

        /// <summary>"x" dessine une croix (bouton fermer), sinon un souligné (reglages avancés).</summary>
        public string Symbole;

        /// <summary>
        /// survol is true while the pointer is over the control. appui is set between mouse down
        /// and mouse up and is also cleared when the pointer leaves, so dragging off a pressed
        /// button drops its pressed look.
        /// </summary>
        private bool survol;
        private bool appui;

        public BoutonDA()
        {
            // User painting with AllPaintingInWmPaint and double buffering draws everything in
            // OnPaint without flicker. ResizeRedraw is needed because every shape is laid out from
            // Width and Height. SupportsTransparentBackColor must be set before BackColor can be
            // Transparent.
            SetStyle(
                ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer,
                true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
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
            appui = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            appui = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            appui = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // Enabled feeds Etat and the text colours, so a change must trigger a repaint.
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            Invalidate();
            base.OnTextChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
            // No background is painted here, so the parent shows through wherever a look leaves
            // pixels untouched. A Genre value outside the six members draws nothing.
            switch (Genre)
            {
                case GenreBouton.Dore: DessinerDore(g); break;
                case GenreBouton.Sombre: DessinerSombre(g); break;
                case GenreBouton.Icone: DessinerIcone(g); break;
                case GenreBouton.Drapeau: DessinerDrapeau(g); break;
                case GenreBouton.Liste: DessinerListe(g); break;
                case GenreBouton.Choix: DessinerChoix(g); break;
            }
        }

        private void DessinerListe(Graphics g)
        {
            int etat = Etat;
            // The top and bottom shades brighten on hover and brighten again when pressed or
            // chosen.
            Color haut = etat == 2 ? Style.Argent(150, 112, 48) : (etat == 1 ? Style.Argent(92, 68, 32) : Style.Argent(70, 52, 24));
            Color bas = etat == 2 ? Style.Argent(82, 60, 24) : (etat == 1 ? Style.Argent(40, 29, 13) : Style.Argent(28, 20, 9));
            Rectangle r = new Rectangle(3, 3, Width - 6, Height - 6);
            using (LinearGradientBrush fond = new LinearGradientBrush(r, haut, bas, 90f))
            {
                g.FillRectangle(fond, r);
            }
            Color liseret = etat == 0 ? Style.Or : Style.OrClair;
            using (Pen p = new Pen(liseret, 2))
            {
                g.DrawRectangle(p, 2, 2, Width - 5, Height - 5);
            }
            // The label is bottom-aligned in the area above Height − 16, so it ends just above the
            // downward pointer. The pointer is 10 pixels wide and 5 tall, centred.
            TextRenderer.DrawText(g, Text, Font, new Rectangle(0, 0, Width, Height - 16),
                Style.OrClair, TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine);
            float cx = Width / 2f;
            float y = Height - 16;
            PointF[] v = new PointF[] { new PointF(cx - 5, y), new PointF(cx + 5, y), new PointF(cx, y + 5) };
            using (SolidBrush b = new SolidBrush(liseret))
            {
                g.FillPolygon(b, v);
            }
        }

        private void DessinerChoix(Graphics g)
        {
            int etat = Etat;
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            // Only hover lightens the top of the gradient. Pressed or chosen keeps the idle shades
            // and shows only through the light border and pointer.
            using (LinearGradientBrush fond = new LinearGradientBrush(r,
                etat == 1 ? Style.Argent(34, 27, 18) : Style.Argent(22, 17, 11),
                Style.FondBas, 90f))
            {
                g.FillRectangle(fond, r);
            }
            using (Pen p = new Pen(etat != 0 ? Style.OrClair : Style.OrSombre, 1))
            {
                g.DrawRectangle(p, r);
            }
            // Text starts at x = 8 and stops 24 pixels before the right edge. That leaves room for
            // the divider at Width − 24 and the pointer centred at Width − 12. Long labels end in
            // an ellipsis.
            TextRenderer.DrawText(g, Text, Font,
                new Rectangle(8, 0, Width - 32, Height), Enabled ? Style.Texte : Style.TexteGris,
                TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
            using (Pen p = new Pen(Color.FromArgb(90, Style.Or), 1))
            {
                g.DrawLine(p, Width - 24, 5, Width - 24, Height - 6);
            }
            float cx = Width - 12;
            // y = Height / 2 − 2 centres the 5-pixel pointer vertically. For example, a height of
            // 24 gives rows 10 to 15.
            float y = Height / 2f - 2f;
            PointF[] v = new PointF[] { new PointF(cx - 5, y), new PointF(cx + 5, y), new PointF(cx, y + 5) };
            using (SolidBrush b = new SolidBrush(etat != 0 ? Style.OrClair : Style.Or))
            {
                g.FillPolygon(b, v);
            }
        }

        private int Etat
        {
            get
            {
                // Disabled overrides everything, including Choisi. Choisi counts as pressed, so a
                // chosen button stays lit without the mouse.
                if (!Enabled)
                {
                    return 0;
                }
                return (appui || Choisi) ? 2 : (survol ? 1 : 0);
            }
        }

        private void DessinerDore(Graphics g)
        {
            int etat = Etat;
            Color haut = etat == 2 ? Style.Argent(150, 112, 48) : (etat == 1 ? Style.Argent(92, 68, 32) : Style.Argent(70, 52, 24));
            Color bas = etat == 2 ? Style.Argent(82, 60, 24) : (etat == 1 ? Style.Argent(40, 29, 13) : Style.Argent(28, 20, 9));
            // The gradient fills a 3-pixel inset, and the 2-pixel border at 2 covers its edge. A
            // control 6 pixels wide or tall or less gives the gradient brush an empty rectangle,
            // which the brush rejects.
            Rectangle r = new Rectangle(3, 3, Width - 6, Height - 6);
            using (LinearGradientBrush fond = new LinearGradientBrush(r, haut, bas, 90f))
            {
                g.FillRectangle(fond, r);
            }
            Color doreBord = etat != 0 ? Style.OrClair : Style.Or;
            using (Pen p = new Pen(doreBord, 2))
            {
                g.DrawRectangle(p, 2, 2, Width - 5, Height - 5);
            }
            // The top highlight line at y = 6 uses alpha 160 when pressed or chosen and 90
            // otherwise.
            using (Pen p = new Pen(Color.FromArgb(etat == 2 ? 160 : 90, Style.OrClair), 1))
            {
                g.DrawLine(p, 6, 6, Width - 7, 6);
            }

            // Losanges latéraux, à mi-hauteur.
            Style.Losange(g, 12, Height / 2f, 5, doreBord);
            Style.Losange(g, Width - 13, Height / 2f, 5, doreBord);

            Texte(g, Enabled ? Style.OrClair : Style.Argent(120, 110, 90));
        }

        private void DessinerSombre(Graphics g)
        {
            int etat = Etat;
            Color haut = etat == 2 ? Style.Argent(72, 54, 26) : (etat == 1 ? Style.Argent(52, 41, 24) : Style.Argent(30, 24, 16));
            // The bottom shade changes only when pressed or chosen. Hover shows only in the top
            // shade and the border.
            Color bas = etat == 2 ? Style.Argent(30, 22, 10) : Style.Argent(16, 13, 9);
            Rectangle r = new Rectangle(1, 1, Width - 2, Height - 2);
            using (LinearGradientBrush fond = new LinearGradientBrush(r, haut, bas, 90f))
            {
                g.FillRectangle(fond, r);
            }
            // This look reads Choisi directly, so a disabled chosen button keeps the light border
            // and the stronger inner frame (alpha 140), while its text turns grey.
            using (Pen p = new Pen(etat == 1 || Choisi ? Style.OrClair : Style.OrSombre, 1))
            {
                g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            }
            using (Pen p = new Pen(Color.FromArgb(Choisi ? 140 : 70, Style.Or), 1))
            {
                g.DrawRectangle(p, 3, 3, Width - 7, Height - 7);
            }

            Texte(g, Enabled ? (Choisi ? Style.OrClair : Style.Texte) : Style.Argent(110, 100, 90));
        }

        private void DessinerIcone(Graphics g)
        {
            int etat = Etat;

            // Pressed is the darkest fill and hover the lightest, which is the reverse of the
            // gradient looks.
            using (SolidBrush b = new SolidBrush(etat == 2 ? Style.Argent(12, 10, 7) : (etat == 1 ? Style.Argent(46, 37, 22) : Style.Argent(22, 18, 12))))
            {
                g.FillRectangle(b, 0, 0, Width, Height);
            }
            using (Pen p = new Pen(etat == 1 ? Style.OrClair : Style.OrSombre, 1))
            {
                g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            }

            // On hover, the "x" cross turns a fixed reddish colour given directly rather than
            // through Argent. Other symbols turn light gold.
            Color trait = etat == 1 ? (Symbole == "x" ? Color.FromArgb(235, 110, 90) : Style.OrClair) : Style.Or;
            using (Pen p = new Pen(trait, 2))
            {
                p.StartCap = p.EndCap = LineCap.Round;
                int m = 7;
                // Any Symbole other than "x", including null, draws the underline. The lines keep
                // a 7-pixel margin, and the −1 keeps them symmetric on the last pixel row and
                // column.
                if (Symbole == "x")
                {
                    g.DrawLine(p, m, m, Width - m - 1, Height - m - 1);
                    g.DrawLine(p, Width - m - 1, m, m, Height - m - 1);
                }
                else
                {
                    g.DrawLine(p, m, Height - m - 1, Width - m - 1, Height - m - 1);
                }
            }
        }

        /// <summary>
        /// Drapeaux vectoriels. Seul le drapeau est dessiné en rendu brut
        /// (sans lissage) pour que les aplats restent nets.
        /// </summary>
        private void DessinerDrapeau(Graphics g)
        {
            Rectangle r = new Rectangle(3, 3, Width - 6, Height - 6);
            g.SmoothingMode = SmoothingMode.None;
            // A null or unknown code falls to the default branch. Flag colours are given directly
            // rather than through Argent, so they keep their own hues.
            switch (Pays)
            {
                case "fr":
                    Bande(g, r, true,
                        Color.FromArgb(0, 85, 164), Color.White, Color.FromArgb(239, 65, 53));
                    break;
                case "de":
                    Bande(g, r, false,
                        Color.Black, Color.FromArgb(221, 0, 0), Color.FromArgb(255, 206, 0));
                    break;
                case "es":
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(170, 21, 27)))
                    {
                        g.FillRectangle(b, r);
                    }
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(241, 191, 0)))
                    {
                        // The yellow band covers the middle half of the flag. For r.Height = 20,
                        // it starts at r.Y + 5 and is 10 rows tall.
                        g.FillRectangle(b, r.X, r.Y + r.Height / 4, r.Width, r.Height / 2);
                    }
                    break;
                default:
                    DrapeauAnglais(g, r);
                    break;
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Cadre doré : plus épais sur le drapeau actif.
            if (Etat == 0)
            {
                // Idle and disabled flags are dimmed by a black veil at alpha 70.
                using (SolidBrush v = new SolidBrush(Color.FromArgb(70, 0, 0, 0)))
                {
                    g.FillRectangle(v, r);
                }
            }
            // The frame sits one pixel outside the flag. It is dark gold when idle, light gold on
            // hover, and gold 2 pixels wide when pressed or chosen.
            using (Pen p = new Pen(Etat == 2 ? Style.Or : (Etat == 1 ? Style.OrClair : Style.OrSombre),
                Etat == 2 ? 2 : 1))
            {
                g.DrawRectangle(p, r.X - 1, r.Y - 1, r.Width + 1, r.Height + 1);
            }
        }

        /// <summary>Drapeau tricolore vertical (France) ou horizontal (Allemagne).</summary>
        private static void Bande(Graphics g, Rectangle r, bool verticales, Color a, Color b, Color c)
        {
            Color[] couleurs = new Color[] { a, b, c };
            for (int i = 0; i < 3; i++)
            {
                // Band edges use i × size / 3 with integer division, so the three bands fill the
                // side with no gaps. For a width of 20, the edges are 0, 6, 13 and 20, giving
                // widths 6, 7 and 7.
                Rectangle z = verticales
                    ? new Rectangle(r.X + r.Width * i / 3, r.Y, r.Width * (i + 1) / 3 - r.Width * i / 3, r.Height)
                    : new Rectangle(r.X, r.Y + r.Height * i / 3, r.Width, r.Height * (i + 1) / 3 - r.Height * i / 3);
                using (SolidBrush p = new SolidBrush(couleurs[i]))
                {
                    g.FillRectangle(p, z);
                }
            }
        }

        /// <summary>Drapeau du Royaume-Uni (repli pour les langues absentes).</summary>
        private static void DrapeauAnglais(Graphics g, Rectangle r)
        {
            Color rouge = Color.FromArgb(200, 16, 46);
            using (SolidBrush b = new SolidBrush(Color.FromArgb(1, 33, 105)))
            {
                g.FillRectangle(b, r);
            }
            // Clipping keeps the 5-pixel diagonals out of the frame margin. ResetClip at the end
            // removes all clipping, not only this clip.
            g.SetClip(r);
            using (Pen p = new Pen(Color.White, 5))
            {
                g.DrawLine(p, r.Left, r.Top, r.Right, r.Bottom);
                g.DrawLine(p, r.Right, r.Top, r.Left, r.Bottom);
            }
            using (Pen p = new Pen(rouge, 1.5f))
            {
                g.DrawLine(p, r.Left, r.Top, r.Right, r.Bottom);
                g.DrawLine(p, r.Right, r.Top, r.Left, r.Bottom);
            }
            int cx = r.X + r.Width / 2;
            int cy = r.Y + r.Height / 2;
            using (SolidBrush b = new SolidBrush(Color.White))
            {
                // The white cross is 8 pixels wide and the red one 4, leaving a 2-pixel white edge
                // on each side. Both are drawn after the diagonals, so they cover them at the
                // centre.
                g.FillRectangle(b, cx - 4, r.Y, 8, r.Height);
                g.FillRectangle(b, r.X, cy - 4, r.Width, 8);
            }
            using (SolidBrush b = new SolidBrush(rouge))
            {
                g.FillRectangle(b, cx - 2, r.Y, 4, r.Height);
                g.FillRectangle(b, r.X, cy - 2, r.Width, 4);
            }
            g.ResetClip();
        }

        private void Texte(Graphics g, Color couleur)
        {
            TextFormatFlags f = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter
                | TextFormatFlags.SingleLine;
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, couleur, f);
        }
    }
}
