/*
 * Declares a six-value enumeration, numbered zero to five in declaration order.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InterfaceDA
{
    public enum GenreBouton
    {
        Dore,
        Sombre,
        Icone,
        Drapeau,
        Liste,
        Choix
    }
}
