/*
 * Turns the Choix-look button into a single-choice selector that owns a styled menu with one item
 * per label. A click opens the menu under the control. Picking an item sets Index, which updates
 * the text and check marks, and then raises ChoixChange. Setting Index from code never raises the
 * event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace InterfaceDA
{
    /// <summary>
    /// Case à choix (Difficulté) : cadre doré, intitulé, pointe dorée à
    /// droite ; un clic ouvre la liste des choix.
    /// </summary>
    public class ChoixDA : BoutonDA
    {
        private readonly ContextMenuStrip menu;
        private readonly List<string> libelles;
        private int index;

        public event EventHandler ChoixChange;

        public ChoixDA()
        {
            Genre = GenreBouton.Choix;
            menu = new ContextMenuStrip();
            menu.Renderer = new RenduMenuDA();
            // The check margin is kept so RenduMenuDA's diamond has room.
            menu.ShowImageMargin = false;
            menu.ShowCheckMargin = true;
            menu.Font = new Font("Segoe UI", 9.5f);
            libelles = new List<string>();
            index = -1;
            Click += delegate
            {
                if (libelles.Count == 0)
                {
                    return;
                }
                // The menu is at least as wide as the box and opens just below its left edge.
                menu.MinimumSize = new Size(Width, 0);
                menu.Show(this, new Point(0, Height));
            };
        }

        /// <summary>Choix affiché, -1 tant que rien n'est chargé.</summary>
        public int Index
        {
            get { return index; }
            set
            {
                // Any out-of-range value becomes −1 with empty text, and so does any value when no
                // labels are loaded.
                index = (value >= 0 && value < libelles.Count) ? value : -1;
                Text = index >= 0 ? libelles[index] : "";
                for (int i = 0; i < menu.Items.Count; i++)
                {
                    ((ToolStripMenuItem)menu.Items[i]).Checked = (i == index);
                }
            }
        }

        public int Nombre
        {
            get { return libelles.Count; }
        }

        /// <summary>
        /// Remplace les libellés affichés, typiquement après un changement de
        /// langue. Le choix courant est conservé s'il existe encore.
        /// </summary>
        public void DefinirLibelles(IList<string> nouveaux)
        {
            int ancien = index;
            libelles.Clear();
            libelles.AddRange(nouveaux);
            menu.Items.Clear();
            for (int i = 0; i < libelles.Count; i++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(libelles[i]);
                // This copy is needed because the for-loop variable is shared by every lambda.
                // Capturing i directly would make every item select libelles.Count.
                int choisi = i;
                item.Click += delegate
                {
                    Index = choisi;
                    // The event is raised even when the picked item is already the current one.
                    if (ChoixChange != null)
                    {
                        ChoixChange(this, EventArgs.Empty);
                    }
                };
                menu.Items.Add(item);
            }
            // Setting Index again re-validates the old index. With 2 new labels, an old index of 2
            // becomes −1; otherwise the text switches to the new label.
            Index = ancien;
        }
    }
}
