/*
 * Supplies the shared palette and the drawing helpers that the other controls call. Every palette
 * colour comes from Argent, which keeps a reference colour's brightness but forces one fixed hue
 * and a low saturation. The helpers keep no state and draw onto a Graphics owned by the caller.
 * Each helper creates and disposes its own pens and brushes, and Cadre and Section are built from
 * Coin and Losange.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InterfaceDA
{
    /// <summary>
    /// Primitives de dessin de la charte graphique :
    /// palette or / argent / bronze, lignes, cadres en relief,
    /// coins ornés, séparateurs avec losange central, intitulés de section.
    ///
    /// Tout est volontairement sans image : le rendu ne dépend pas d'un
    /// graphisme externe et reste net à toute résolution.
    ///
    /// Les couleurs de la palette passent par Argent, qui leur impose une
    /// teinte fixe et une saturation réduite.
    /// </summary>
    public static class Style
    {
        /// <summary>
        /// Fixed hue in degrees given to every non-grey colour. 215 / 360 × 6 ≈ 3.58, so the hue
        /// always falls in sector 3 and blue is the strongest channel.
        /// </summary>
        private const float Teinte = 215f;
        private const float FacteurSaturation = 0.3f;
        /// <summary>
        /// This is a brightness gain. Any source whose largest channel is 243 or more reaches full
        /// brightness after the clamp (243 / 255 × 1.05 ≈ 1.0).
        /// </summary>
        private const float FacteurLuminosite = 1.05f;

        /// <summary>
        /// Couleur argent dérivée d'une couleur de référence.
        ///
        /// L'intensité de la couleur de référence est conservée (légèrement
        /// relevée), sa teinte est remplacée par une teinte fixe et sa saturation
        /// est réduite. Les gris purs sont rendus tels quels.
        /// </summary>
        public static Color Argent(int r, int g, int b)
        {
            return Argent(255, r, g, b);
        }

        public static Color Argent(int a, int r, int g, int b)
        {
            // Only exact greys skip the conversion and keep their values and alpha. A colour such
            // as (10, 10, 11) is still tinted.
            if (r == g && g == b)
            {
                return Color.FromArgb(a, r, g, b);
            }

            int ma = Math.Max(r, Math.Max(g, b));
            int mi = Math.Min(r, Math.Min(g, b));

            // Saturation is (max − min) / max scaled by 0.3, so it never exceeds 0.3. Brightness
            // is max / 255 scaled by 1.05.
            float saturation = Math.Min(1f, (ma == 0 ? 0f : (ma - mi) / (float)ma) * FacteurSaturation);
            float luminosite = Math.Min(1f, ma / 255f * FacteurLuminosite);

            float teinte = Teinte / 360f * 6f;
            int secteur = (int)Math.Floor(teinte);
            float f = teinte - secteur;

            float p = luminosite * (1 - saturation);
            float q = luminosite * (1 - saturation * f);
            float t = luminosite * (1 - saturation * (1 - f));

            float r1, g1, b1;
            // With Teinte at 215, only case 3 runs. For Or (201, 164, 92): saturation ≈ 0.163,
            // brightness ≈ 0.828 and f ≈ 0.583. That gives p ≈ 0.693 and q ≈ 0.749, so the result
            // is about (177, 191, 211).
            switch (secteur % 6)
            {
                case 0: r1 = luminosite; g1 = t; b1 = p; break;
                case 1: r1 = q; g1 = luminosite; b1 = p; break;
                case 2: r1 = p; g1 = luminosite; b1 = t; break;
                case 3: r1 = p; g1 = q; b1 = luminosite; break;
                case 4: r1 = t; g1 = p; b1 = luminosite; break;
                default: r1 = luminosite; g1 = p; b1 = q; break;
            }

            return Color.FromArgb(a,
                (int)(r1 * 255 + .5f),
                (int)(g1 * 255 + .5f),
                (int)(b1 * 255 + .5f));
        }

        /// <summary>
        /// These arguments are not the final colours. After Argent they all become cool silver-blue
        /// tones of similar brightness.
        /// </summary>
        public static readonly Color Or         = Argent(201, 164,  92);
        public static readonly Color OrClair    = Argent(236, 205, 140);
        public static readonly Color OrSombre   = Argent(110,  84,  40);
        public static readonly Color Bronze     = Argent( 70,  54,  30);
        public static readonly Color Texte      = Argent(216, 208, 192);
        public static readonly Color TexteGris  = Argent(154, 144, 128);
        public static readonly Color FondHaut   = Argent( 24,  19,  13);
        public static readonly Color FondBas    = Argent( 10,   8,   6);

        /// <summary>Losange plein (ornement central des boutons/menus).</summary>
        public static void Losange(Graphics g, float cx, float cy, float r, Color couleur)
        {
            PointF[] p = new PointF[]
            {
                new PointF(cx, cy - r), new PointF(cx + r, cy),
                new PointF(cx, cy + r), new PointF(cx - r, cy)
            };
            using (SolidBrush b = new SolidBrush(couleur))
            {
                g.FillPolygon(b, p);
            }
        }

        /// <summary>Coin orné : deux traits dorés en équerre + losange.</summary>
        public static void Coin(Graphics g, int x, int y, int dx, int dy)
        {
            // dx and dy are +1 or −1 and choose the direction of the two 18-pixel arms. The
            // diamond sits 6 pixels inward along the diagonal.
            using (Pen p = new Pen(Or, 2))
            {
                g.DrawLine(p, x, y, x + dx * 18, y);
                g.DrawLine(p, x, y, x, y + dy * 18);
            }
            Losange(g, x + dx * 6, y + dy * 6, 3.5f, OrClair);
        }

        /// <summary>Cadre de panneau : double liseré doré aux coins ornés.</summary>
        public static void Cadre(Graphics g, Rectangle r)
        {
            using (Pen p = new Pen(OrSombre, 2))
            {
                g.DrawRectangle(p, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
            }
            using (Pen p = new Pen(Color.FromArgb(120, Or), 1))
            {
                g.DrawRectangle(p, r.X + 6, r.Y + 6, r.Width - 13, r.Height - 13);
            }
            // Right and Bottom lie one pixel past the last pixel, so Right − 4 and Bottom − 4
            // mirror Left + 3 and Top + 3. The signs point each corner's arms inward.
            Coin(g, r.Left + 3, r.Top + 3, 1, 1);
            Coin(g, r.Right - 4, r.Top + 3, -1, 1);
            Coin(g, r.Left + 3, r.Bottom - 4, 1, -1);
            Coin(g, r.Right - 4, r.Bottom - 4, -1, -1);
        }

        /// <summary>Séparateur doré : trait fondu avec losange central.</summary>
        public static void Separateur(Graphics g, int x, int y, int largeur)
        {
            // The end colours passed to the constructor are replaced by InterpolationColors. The
            // result is a left-to-right blend that is clear at both ends and gold at alpha 200 in
            // the middle. largeur must be positive, because the gradient brush rejects an empty
            // rectangle.
            using (LinearGradientBrush b = new LinearGradientBrush(
                new Rectangle(x, y, largeur, 1), Color.Transparent, Color.Transparent, 0f))
            {
                ColorBlend cb = new ColorBlend();
                cb.Colors = new Color[] { Color.FromArgb(0, Or), Color.FromArgb(200, Or), Color.FromArgb(0, Or) };
                cb.Positions = new float[] { 0f, 0.5f, 1f };
                b.InterpolationColors = cb;
                g.FillRectangle(b, x, y, largeur, 1);
            }
            Losange(g, x + largeur / 2f, y + 0.5f, 3.5f, Or);
        }

        /// <summary>
        /// Intitulé de page : cartouche sombre semi-transparent à bordure
        /// bronze, le titre posé sur le bord haut.
        /// </summary>
        public static void Section(Graphics g, Rectangle r, string titre, Font police)
        {
            using (SolidBrush b = new SolidBrush(Argent(120, 30, 24, 16)))
            {
                g.FillRectangle(b, r);
            }
            using (Pen p = new Pen(Bronze, 1))
            {
                g.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            }
            Size taille = TextRenderer.MeasureText(titre, police);
            // The label box is centred vertically on the top border and padded by 4 pixels on each
            // side. Its opaque FondHaut fill hides the border line behind the title.
            Rectangle etiquette = new Rectangle(r.X + 18, r.Y - taille.Height / 2,
                taille.Width + 8, taille.Height);
            using (SolidBrush b = new SolidBrush(FondHaut))
            {
                g.FillRectangle(b, etiquette);
            }
            TextRenderer.DrawText(g, titre, police, new Point(etiquette.X + 4, etiquette.Y), Or);
            // The diamond sits on the top border at X + 10, just left of the label, which starts
            // at X + 18.
            Losange(g, r.X + 10, r.Y + 0.5f, 3, Or);
        }
    }
}
