using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using InterfaceDA;
using Xunit;

namespace Tests
{
    public class PatcherTests
    {
        /// <summary>
        /// This is the status text after a successful check; many tests compare Fin() with it.
        /// </summary>
        private const string AJour = "Le jeu est à jour.";

        /// <summary>
        /// Asserts byte-for-byte equality between the served copy and the game copy of each
        /// relative path.
        /// </summary>
        private static void Identique(Partie p, params string[] chemins)
        {
            foreach (string c in chemins) { Assert.Equal(File.ReadAllBytes(p.Servi + c), File.ReadAllBytes(p.Jeu + c)); }
        }

        // Change le contenu de Data/carte.dat sans changer sa taille ni sa date, une date ronde
        // que le cache a déjà notée : le cache s'y fierait.
        private static void Alterer(Partie p)
        {
            DateTime date = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(p.Jeu + "Data/carte.dat", date);
            // This check lets the cache record the rounded date and the current size before the
            // content changes.
            Assert.Equal(AJour, p.Ouvrir().Fin());
            // Twelve characters, the same length as « carte du jeu ». The date is set again
            // afterwards because the write updates it.
            File.WriteAllText(p.Jeu + "Data/carte.dat", "############");
            File.SetLastWriteTimeUtc(p.Jeu + "Data/carte.dat", date);
        }

        /// <summary>
        /// Waits up to 30 seconds for the server to append a report, then returns the whole log.
        /// </summary>
        private static string Rapport(Partie p)
        {
            Partie.Attendre(() => File.Exists(p.Servi + "rapports.log"));
            return File.ReadAllText(p.Servi + "rapports.log");
        }

        [Fact]
        public void MiseAJourAuDemarrage()
        {
            using (Partie p = new Partie())
            {
                p.Servir();
                // The game folder holds only the patcher, so this first check must download every
                // served file, including the missing options.ini, and enable Jouer.
                Pilote f = p.Ouvrir();
                Assert.Equal(AJour, f.Fin());
                Identique(p, "PGM.exe", "config.exe", "options.ini", "Data/carte.dat");
                Assert.True(f.Actif("boutonJouer"));
            }
        }

        [Fact]
        public void CacheSansTelechargementInutile()
        {
            using (Partie p = new Partie())
            {
                p.Servir();
                Assert.Equal(AJour, p.Ouvrir().Fin());
                // The date of Data/carte.dat is kept to prove that the second check does not
                // rewrite it. PGM.exe, which grew by one byte, must be fetched again.
                DateTime carte = File.GetLastWriteTimeUtc(p.Jeu + "Data/carte.dat");
                File.AppendAllText(p.Jeu + "PGM.exe", "!");
                Assert.Equal(AJour, p.Ouvrir().Fin());
                Assert.Equal(carte, File.GetLastWriteTimeUtc(p.Jeu + "Data/carte.dat"));
                Identique(p, "PGM.exe");
            }
        }

        [Fact]
        public void FichiersDeConfigurationGardesOuRecuperes()
        {
            using (Partie p = new Partie())
            {
                File.WriteAllText(p.Servi + "touches.ini", "Saut=Espace");
                File.WriteAllText(p.Servi + "configuration.txt", "options.ini\ntouches.ini");
                // The player's own options.ini already exists and must survive. touches.ini, also
                // listed as configuration but absent, must be fetched.
                File.WriteAllText(p.Jeu + "options.ini", "PleinEcran=1");
                p.Servir();
                Assert.Equal(AJour, p.Ouvrir().Fin());
                Assert.Equal("PleinEcran=1", File.ReadAllText(p.Jeu + "options.ini"));
                Identique(p, "touches.ini");
            }
        }

        [Fact]
        public void RapportDesAjoutsEtModifications()
        {
            using (Partie p = new Partie())
            {
                // Before the first check, the game folder gets a file the server lacks, a changed
                // served file, files matched by the exclusions (UserData/, *.log), and an old
                // cache file.
                Directory.CreateDirectory(p.Jeu + "Mods");
                Directory.CreateDirectory(p.Jeu + "UserData");
                Directory.CreateDirectory(p.Jeu + "Data");
                File.WriteAllText(p.Jeu + "Mods/extra.txt", "mod");
                File.WriteAllText(p.Jeu + "Data/carte.dat", "vieille carte");
                File.WriteAllText(p.Jeu + "UserData/sauvegarde.dat", "partie");
                File.WriteAllText(p.Jeu + "notes.log", "notes");
                File.WriteAllText(p.Jeu + "PGM_Patcher.cache", "ancien");
                p.Servir();
                Assert.Equal(AJour, p.Ouvrir().Fin());
                // The report is split on its « modifies » key. Text before it must list the added
                // files, including Patcher.exe, which the server does not serve, and text after it
                // must list the changed carte.dat. Excluded files, Patcher.exe.config and
                // PGM_Patcher.cache must appear in neither part.
                string[] rapport = Rapport(p).Split(new[] { "\"modifies\"" }, StringSplitOptions.None);
                Assert.Contains("\"Mods/extra.txt\"", rapport[0]);
                Assert.Contains("\"Patcher.exe\"", rapport[0]);
                Assert.Contains("\"Data/carte.dat\"", rapport[1]);
                foreach (string exclu in new[] { "sauvegarde", "notes.log", "Patcher.exe.config", "PGM_Patcher.cache" })
                {
                    Assert.DoesNotContain(exclu, rapport[0] + rapport[1]);
                }
            }
        }

        [Fact]
        public void ReparerIgnoreLeCache()
        {
            using (Partie p = new Partie())
            {
                p.Servir();
                Assert.Equal(AJour, p.Ouvrir().Fin());
                Alterer(p);
                // After Alterer, the normal check trusts the cache and leaves the altered content.
                // Réparer must check every file again and restore it.
                Pilote f = p.Ouvrir();
                Assert.Equal(AJour, f.Fin());
                Assert.NotEqual("carte du jeu", File.ReadAllText(p.Jeu + "Data/carte.dat"));
                // Cliquer returns at once; Fin then waits for the repair started by the click.
                f.Cliquer("boutonReparer");
                Assert.Equal(AJour, f.Fin());
                Identique(p, "Data/carte.dat");
            }
        }

        [Fact]
        public void VerificationCompleteApresVingtQuatreHeures()
        {
            using (Partie p = new Partie())
            {
                p.Servir();
                Assert.Equal(AJour, p.Ouvrir().Fin());
                Alterer(p);
                // The first cache line becomes « complet » followed by ticks from 25 hours ago.
                // The next check must then be a full one that restores the file and writes a newer
                // « complet » line.
                string[] cache = File.ReadAllLines(p.Jeu + "PGM_Patcher.cache");
                cache[0] = "complet " + DateTime.UtcNow.AddHours(-25).Ticks;
                File.WriteAllLines(p.Jeu + "PGM_Patcher.cache", cache);
                Assert.Equal(AJour, p.Ouvrir().Fin());
                Identique(p, "Data/carte.dat");
                Assert.StartsWith("complet ", File.ReadAllLines(p.Jeu + "PGM_Patcher.cache")[0]);
                Assert.NotEqual(cache[0], File.ReadAllLines(p.Jeu + "PGM_Patcher.cache")[0]);
            }
        }

        [Fact]
        public void ServeurInjoignable()
        {
            using (Partie p = new Partie())
            {
                // No server is started, so the check fails and Jouer stays disabled. After PGM.exe
                // is copied in by hand, Réparer must enable Jouer although the server is still
                // unreachable.
                Pilote f = p.Ouvrir();
                Assert.Equal("Serveur de mise à jour injoignable : le jeu n'a pas été vérifié.", f.Fin());
                Assert.False(f.Actif("boutonJouer"));
                File.Copy(Partie.Bin + "PGM.exe", p.Jeu + "PGM.exe");
                f.Cliquer("boutonReparer");
                f.Fin();
                Assert.True(f.Actif("boutonJouer"));
            }
        }

        [Fact]
        public void TelechargementAbimeOuHorsDuDossier()
        {
            using (Partie p = new Partie())
            using (HttpListener faux = new HttpListener())
            {
                // A fake server on the same port answers file requests with « carte du jeu » and
                // every other request with this manifest. It counts file requests in envois.
                string manifeste = "{\"exclusions\":[],\"fichiers\":[{\"c\":\"Data/carte.dat\",\"t\":12,\"h\":\"" + new string('0', 64) + "\",\"cfg\":0}]}";
                int envois = 0;
                faux.Prefixes.Add(p.Adresse + "/");
                faux.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext c = faux.GetContext();
                            bool fichier = c.Request.Url.AbsolutePath.StartsWith("/patch/fichiers/");
                            if (fichier) { envois++; }
                            byte[] corps = Encoding.UTF8.GetBytes(fichier ? "carte du jeu" : manifeste);
                            c.Response.OutputStream.Write(corps, 0, corps.Length);
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                Directory.CreateDirectory(p.Jeu + "Data");
                File.WriteAllText(p.Jeu + "Data/carte.dat", "vieille carte");
                Pilote f = p.Ouvrir();
                // The download must be rejected after two requests. The old file must be kept and
                // no .pgmtmp file left behind.
                Assert.Equal("Erreur de mise à jour : Data/carte.dat : fichier recu incomplet ou modifie", f.Fin());
                Assert.Equal(2, envois);
                Assert.Equal("vieille carte", File.ReadAllText(p.Jeu + "Data/carte.dat"));
                Assert.False(File.Exists(p.Jeu + "Data/carte.dat.pgmtmp"));
                // The server thread's lambda captures manifeste, so this assignment changes the
                // next answer. A path leaving the game folder must be refused before any download,
                // leaving envois at 2 and nothing written outside.
                manifeste = manifeste.Replace("Data/carte.dat", "../dehors.txt");
                f.Cliquer("boutonReparer");
                Assert.EndsWith("chemin hors du dossier du jeu", f.Fin());
                Assert.Equal(2, envois);
                Assert.False(File.Exists(p.Racine + "/dehors.txt"));
            }
        }

        [Fact]
        public void JeuOuvertPendantLaMiseAJour()
        {
            using (Partie p = new Partie())
            {
                // /bin/sleep, copied as PGM.exe and run for 60 seconds from the game folder,
                // stands for a running game. The patcher must refuse to update and leave that file
                // untouched.
                File.Copy("/bin/sleep", p.Jeu + "PGM.exe");
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(p.Jeu + "PGM.exe", "60")
                    { UseShellExecute = false, WorkingDirectory = p.Jeu });
                p.Servir();
                Pilote f = p.Ouvrir();
                Assert.Equal("Fermez le jeu (PGM.exe) avant la mise à jour, puis cliquez sur Réparer.", f.Fin());
                Assert.False(f.Actif("boutonJouer"));
                Assert.Equal(File.ReadAllBytes("/bin/sleep"), File.ReadAllBytes(p.Jeu + "PGM.exe"));
            }
        }

        [Fact]
        public void LePatcherSeMetAJour()
        {
            using (Partie p = new Partie())
            {
                // The served Patcher.exe is the built one followed by 16 extra bytes, so it
                // differs from the running copy, which must be replaced.
                File.WriteAllBytes(p.Servi + "Patcher.exe", File.ReadAllBytes(Partie.Bin + "Patcher.exe").Concat(new byte[16]).ToArray());
                p.Servir();
                // Dans son propre processus : l'ancien patcher se ferme pendant que son fil finit.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "\"" + p.Jeu + "Patcher.exe\"")
                    { UseShellExecute = false, WorkingDirectory = p.Jeu });
                // Success means PGM.exe was downloaded and no Patcher.exe.old remains; the patcher
                // must then equal the served one.
                Partie.Attendre(() => File.Exists(p.Jeu + "PGM.exe") && !File.Exists(p.Jeu + "Patcher.exe.old"));
                Identique(p, "Patcher.exe");
            }
        }

        [Fact]
        public void Langue()
        {
            using (Partie p = new Partie())
            {
                Directory.CreateDirectory(p.Jeu + "UserData");
                // lang.cfg holds a number and a language code. en must switch the texts to
                // English, and clicking the de flag must rewrite only the code to « 1252 de ». An
                // unknown code xx must fall back to « JOUER ».
                File.WriteAllText(p.Jeu + "UserData/lang.cfg", "1252 en");
                Pilote f = p.Ouvrir();
                Assert.Equal("Update server unreachable: the game was not checked.", f.Fin());
                Assert.Equal("PLAY", f.Texte("boutonJouer"));
                // Flag buttons are taken from the window's drapeaux dictionary and clicked on the
                // window thread through Faire.
                f.Faire(fen => Pilote.Appeler(Pilote.Champ<Dictionary<string, BoutonDA>>(fen, "drapeaux")["de"], "OnClick", EventArgs.Empty));
                Assert.Equal("1252 de", File.ReadAllText(p.Jeu + "UserData/lang.cfg"));
                Assert.Equal("SPIELEN", f.Texte("boutonJouer"));
                Assert.Equal("Update-Server nicht erreichbar: Das Spiel wurde nicht geprüft.", f.Etat);
                File.WriteAllText(p.Jeu + "UserData/lang.cfg", "1252 xx");
                Assert.Equal("JOUER", p.Ouvrir().Texte("boutonJouer"));
            }
        }

        [Fact]
        public void NombreDeFenetresEtJouer()
        {
            using (Partie p = new Partie())
            {
                // Without PGM.exe on the server the check still succeeds. Jouer must then show a «
                // Fichier introuvable » message box instead of launching, so lance.log is never
                // created.
                File.Delete(p.Servi + "PGM.exe");
                p.Servir();
                Pilote f = p.Ouvrir();
                Assert.Equal(AJour, f.Fin());
                f.Cliquer("boutonJouer");
                Partie.Attendre(() => f.Message() == "Fichier introuvable : PGM.exe");
                Assert.False(File.Exists(p.Jeu + "lance.log"));
                File.Copy(Partie.Bin + "PGM.exe", p.Servi + "PGM.exe");
                f.Cliquer("boutonReparer");
                Assert.Equal(AJour, f.Fin());
                // The second entry of menuFenetres must set the count shown as ×2. Jouer must then
                // start PGM.exe twice from the game folder and close the patcher.
                f.Faire(fen => Pilote.Appeler(Pilote.Champ<ContextMenuStrip>(fen, "menuFenetres").Items[1], "PerformClick"));
                Assert.Equal("×2", f.Texte("boutonFenetres"));
                f.Cliquer("boutonJouer");
                Partie.Attendre(() => f.Ferme, 60);
                Partie.Attendre(() => File.ReadAllLines(p.Jeu + "lance.log").Length == 2);
                Assert.All(File.ReadAllLines(p.Jeu + "lance.log"), l => Assert.Equal("PGM.exe " + p.Jeu.TrimEnd('/'), l));
            }
        }

        [Fact]
        public void Configuration()
        {
            using (Partie p = new Partie())
            {
                // With config.exe absent the configuration button stays disabled until a repair
                // downloads it. Its click must run config.exe with the game folder as working
                // directory.
                File.Delete(p.Servi + "config.exe");
                p.Servir();
                Pilote f = p.Ouvrir();
                Assert.Equal(AJour, f.Fin());
                Assert.False(f.Actif("boutonConfig"));
                File.Copy(Partie.Bin + "PGM.exe", p.Servi + "config.exe");
                f.Cliquer("boutonReparer");
                f.Fin();
                Assert.True(f.Actif("boutonConfig"));
                f.Cliquer("boutonConfig");
                Partie.Attendre(() => File.Exists(p.Jeu + "lance.log") && File.ReadAllText(p.Jeu + "lance.log").Length > 0);
                Assert.Equal("config.exe " + p.Jeu.TrimEnd('/'), File.ReadAllLines(p.Jeu + "lance.log")[0]);
            }
        }

        // Sous mono, Process.Start n'ouvre pas d'adresse web : l'adresse jointe par le programme
        // est lue, et le clic ne doit pas faire tomber la fenêtre.
        [Fact]
        public void SiteEtWiki()
        {
            using (Partie p = new Partie())
            {
                // No server is needed here. Faire runs after the queued click on the same thread,
                // then reads AdresseSite, which must be the server address with a trailing slash;
                // the window must stay open.
                Pilote f = p.Ouvrir();
                f.Cliquer("boutonSite");
                Assert.Equal(p.Adresse + "/", f.Faire(fen => fen.GetType().GetField("AdresseSite", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)));
                Assert.False(f.Ferme);
            }
        }

        [Fact]
        public void FenetreSansBordure()
        {
            using (Partie p = new Partie())
            {
                Pilote f = p.Ouvrir();
                f.Fin();
                // A left press at (10, 10) followed by a move to (40, 25) must move the borderless
                // window by the same (30, 15) offset.
                Assert.Equal(new System.Drawing.Size(30, 15), f.Faire(fen =>
                {
                    System.Drawing.Point avant = fen.Location;
                    Pilote.Appeler(fen, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
                    Pilote.Appeler(fen, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 40, 25, 0));
                    return new System.Drawing.Size(fen.Location.X - avant.X, fen.Location.Y - avant.Y);
                }));
                // Sans gestionnaire de fenêtres, mono ne garde l'état demandé que dans son champ,
                // lu dans le même passage que le clic.
                Assert.Equal(FormWindowState.Minimized, f.Faire(fen =>
                {
                    Pilote.Appeler(Pilote.Champ<Control>(fen, "boutonReduire"), "OnClick", EventArgs.Empty);
                    return typeof(Form).GetField("window_state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fen);
                }));
                // boutonFermer and boutonQuitter must each close the window; a fresh patcher is
                // opened to test the second.
                f.Cliquer("boutonFermer");
                Partie.Attendre(() => f.Ferme);
                f = p.Ouvrir();
                f.Fin();
                f.Cliquer("boutonQuitter");
                Partie.Attendre(() => f.Ferme);
            }
        }

        /// <summary>
        /// Calls a private static method of FenetrePatcher by name, for rules that need no window.
        /// </summary>
        private static object Regle(string nom, params object[] args)
        {
            return Type.GetType("Patcher.FenetrePatcher, Patcher").GetMethod(nom, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        }

        [Fact]
        public void ReglesDExclusion()
        {
            // Case is ignored. A pattern ending in a slash excludes only a top-level folder
            // (Data/UserData/x is kept), and ? matches exactly one character. A * after a folder
            // stays within that folder (cache/sous/x.bin is kept), while *.log also matches inside
            // a subfolder.
            List<string> motifs = new List<string> { "userdata/", "*.log", "data/?.tmp", "cache/*.bin" };
            foreach (string exclu in new[] { "UserData/lang.cfg", "logs/Jeu.log", "data/a.tmp", "cache/x.bin" })
            {
                Assert.True((bool) Regle("EstExclu", exclu, motifs), exclu);
            }
            foreach (string garde in new[] { "Data/UserData/x", "userdata.txt", "data/ab.tmp", "cache/sous/x.bin", "x.bin", "log" })
            {
                Assert.False((bool) Regle("EstExclu", garde, motifs), garde);
            }
        }

        [Fact]
        public void TailleLisible()
        {
            // 1048575 bytes is 1024×1024−1 and must give 1023 Ko, truncated rather than rounded to
            // 1024. Mo uses one decimal and Go two, with the current culture's separator: 1572864
            // is 1.5 Mo and 3221225472 is 3 Go.
            Assert.Equal("1023 Ko", Regle("Taille", 1048575L));
            Assert.Equal(1.5.ToString("0.0") + " Mo", Regle("Taille", 1572864L));
            Assert.Equal(3.ToString("0.00") + " Go", Regle("Taille", 3221225472L));
        }
    }
}
