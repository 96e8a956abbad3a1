// Exemple de la bibliothèque InterfaceDA : chaque contrôle posé sur une fenêtre comme un
// appelant l'emploie ; chaque événement écrit ce qui s'est passé sur la ligne du bas.
using System;
using System.Drawing;
using System.Windows.Forms;
using InterfaceDA;

namespace ExempleInterfaceDA
{
    /// <summary>
    /// Every event handler ends in Ecrire, which replaces the stored message and repaints. The
    /// window therefore shows only the most recent event.
    /// </summary>
    internal class FenetreExemple : Form
    {
        /// <summary>
        /// This message is drawn at (40, 285) by OnPaint. A new one becomes visible only after the
        /// repaint that Ecrire requests.
        /// </summary>
        private string message = "Cliquez, cochez, choisissez ou glissez.";

        public FenetreExemple()
        {
            Text = "Exemple InterfaceDA";
            ClientSize = new Size(480, 330);
            BackColor = Style.FondBas;
            // Double buffering avoids flicker when Ecrire invalidates the whole window after each
            // event.
            DoubleBuffered = true;

            Ajouter(new BoutonDA { Genre = GenreBouton.Dore, Text = "JOUER" }, 30, 30, 150, 50);
            Ajouter(new BoutonDA { Genre = GenreBouton.Sombre, Text = "Choisi", Choisi = true }, 200, 30, 100, 30);
            Ajouter(new BoutonDA { Genre = GenreBouton.Sombre, Text = "Désactivé", Enabled = false }, 310, 30, 100, 30);
            Ajouter(new BoutonDA { Genre = GenreBouton.Icone, Symbole = "x" }, 430, 30, 22, 22);
            Ajouter(new BoutonDA { Genre = GenreBouton.Drapeau, Pays = "de", Text = "Deutsch" }, 200, 80, 40, 28);
            Ajouter(new BoutonDA { Genre = GenreBouton.Liste, Text = "×1" }, 250, 70, 36, 50);
            Ajouter(new BoutonDA { Genre = GenreBouton.Choix, Text = "Choix" }, 300, 80, 110, 24);

            CaseDA son = new CaseDA { Text = "Son activé", Bounds = new Rectangle(40, 160, 160, 24) };
            son.CocheChange += (s, e) => Ecrire("Son activé : " + (son.Coche ? "oui" : "non"));
            ChoixDA difficulte = new ChoixDA { Bounds = new Rectangle(220, 160, 140, 24) };
            // Index 1 refers to « Normal » in these labels.
            difficulte.DefinirLibelles(new[] { "Facile", "Normal", "Difficile" });
            difficulte.Index = 1;
            difficulte.ChoixChange += (s, e) => Ecrire("Difficulté : " + difficulte.Text);
            CurseurDA volume = new CurseurDA { Bounds = new Rectangle(40, 210, 320, 24) };
            // Valeur 5 lies within 0..10. A value above the maximum would be clamped, as the
            // CurseurDA test shows with 12 becoming 10.
            volume.DefinirBornes(0, 10);
            volume.Valeur = 5;
            volume.ValeurChange += (s, e) => Ecrire("Volume : " + volume.Valeur);
            Controls.AddRange(new Control[] { son, difficulte, volume });
        }

        /// <summary>
        /// The button is placed in client coordinates (x, y, width, height). Each click writes the
        /// button's Genre and Text as the message.
        /// </summary>
        private void Ajouter(BoutonDA bouton, int x, int y, int largeur, int hauteur)
        {
            bouton.SetBounds(x, y, largeur, hauteur);
            bouton.Click += (s, e) => Ecrire("Clic : " + bouton.Genre + " « " + bouton.Text + " »");
            Controls.Add(bouton);
        }

        /// <summary>
        /// Invalidate only schedules a repaint, so the new message appears when OnPaint next runs.
        /// </summary>
        private void Ecrire(string texte)
        {
            message = texte;
            Invalidate();
        }

        /// <summary>
        /// The « Réglages » box spans 24..456 by 140..250. That range surrounds the check box,
        /// drop-down and slider placed at y 160 to 234, and the message sits below the separator.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Style.Cadre(e.Graphics, ClientRectangle);
            Style.Section(e.Graphics, new Rectangle(24, 140, 432, 110), "Réglages", Font);
            Style.Separateur(e.Graphics, 40, 270, 400);
            TextRenderer.DrawText(e.Graphics, message, Font, new Point(40, 285), Style.Texte);
        }

        /// <summary>
        /// Windows Forms needs the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new FenetreExemple());
        }
    }
}
