// Stand-in du jeu PGM.exe, programme hôte qui n'est pas refait ici ; copié sous le nom
// config.exe, il tient aussi lieu de l'outil de réglages. Ajoute à lance.log, dans son dossier
// de travail, son nom de fichier et ce dossier, puis ouvre une fenêtre vide à son nom.
using System;
using System.IO;
using System.Windows.Forms;

namespace PGM
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            string nom = Path.GetFileName(Application.ExecutablePath);
            File.AppendAllText("lance.log", nom + " " + Environment.CurrentDirectory + Environment.NewLine);
            Application.Run(new Form { Text = nom });
        }
    }
}
