/*
 * Runs a borderless launcher window that, once shown, checks the game folder against a JSON
 * manifest fetched from the update server, downloads missing or differing files, and then starts
 * one or more game clients. MettreAJour starts a background thread that runs MiseAJour; that
 * thread reports progress through Etat and finishes through FinMiseAJour, and both of these hand
 * their work to the UI thread with BeginInvoke. The enCours flag stops a second run from starting
 * while one is active. File digests are SHA-256, and a cache file keyed by size and last-write
 * time lets unchanged files skip rehashing until a full check is forced after 24 hours. Local
 * files that are unknown to the manifest or differ from it are reported to the server in a
 * background POST, and Jouer starts the requested number of clients before closing the launcher.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using InterfaceDA;

namespace Patcher
{
    // Patcher de PGM : vérifie et met à jour les fichiers du jeu, puis le lance.
    internal class FenetrePatcher : Form
    {
        // ------------------------------------------------------------------
        // Constantes
        // ------------------------------------------------------------------
        // En HTTPS : le manifeste n'est pas signé, et ses empreintes décident de ce qui est installé.
        private static readonly string Serveur = ConfigurationManager.AppSettings["Serveur"] ?? "https://203.0.113.10";
        /// <summary>
        /// The four endpoints share one base, so changing the Serveur application setting moves the
        /// manifest, the report, the file downloads and the website link together.
        /// </summary>
        private static readonly string AdresseManifeste = Serveur + "/patch/manifeste.php";
        private static readonly string AdresseRapport = Serveur + "/patch/rapport.php";
        private static readonly string AdresseFichiers = Serveur + "/patch/fichiers/";
        private static readonly string AdresseSite = Serveur + "/";
        /// <summary>
        /// Both executables are resolved relative to the patcher's own folder through Chemin, and
        /// JeuOuvert uses ExeJeu's name without its extension as the process name to search for.
        /// </summary>
        private const string ExeJeu = "PGM.exe";
        private const string ExeConfig = "config.exe";

        /// <summary>
        /// ChargerLangues reads this file and takes its second whitespace-separated word as the
        /// language code; ChangerLangue rewrites it with a fixed first word followed by the code.
        /// </summary>
        private const string FichierLangue = "UserData\\lang.cfg";
        /// <summary>
        /// The cache file sits in the game folder itself, so the scan in MiseAJour finds it; it is
        /// left out of the report of added files.
        /// </summary>
        private const string FichierCache = "PGM_Patcher.cache";

        /// <summary>
        /// Layout in pixels: the banner image fills the top 400 rows, and OnPaint draws the panel
        /// in the remaining 160 rows (560 - 400).
        /// </summary>
        private const int Largeur = 800, Hauteur = 560, HauteurBanniere = 400;

        /// <summary>
        /// FenetresMax sets how many entries the window-count menu gets (1 to 4). The three delays
        /// are milliseconds used by AttendreDemarrage: up to 30 s polling for a main window, up to
        /// 20 s waiting for input idle, then a fixed 1.5 s pause.
        /// </summary>
        private const int FenetresMax = 4;
        private const int AttenteFenetreMax = 30000;
        private const int AttenteDemarrageMax = 20000;
        private const int MargeApresDemarrage = 1500;

        // Index des textes traduits.
        private const int T_JOUER = 0, T_CONFIG = 1, T_QUITTER = 2, T_LANGUE = 3, T_A_JOUR = 4,
                          T_INTROUVABLE = 5, T_ERREUR_LANGUE = 6, T_UNE_FENETRE = 7,
                          T_FENETRES = 8, T_NB_FENETRES = 9, T_CONNEXION = 10,
                          T_VERIFICATION = 11, T_TELECHARGEMENT = 12, T_HORS_LIGNE = 13,
                          T_ERREUR = 14, T_JEU_OUVERT = 15, T_REPARER = 16,
                          T_SITE = 17, T_MISE_A_JOUR_PATCHER = 18, T_A_TELECHARGER = 19,
                          T_FICHIER_BLOQUE = 20;

        // Textes de l'interface, par langue.
        private static readonly Dictionary<string, string[]> Textes =
            new Dictionary<string, string[]>
            {
                { "fr", new[] { "JOUER", "Configuration", "Quitter", "Langue",
                    "Le jeu est à jour.", "Fichier introuvable : ",
                    "Impossible de changer la langue : ", "1 fenêtre", "{0} fenêtres",
                    "Nombre de fenêtres de jeu", "Connexion au serveur de mise à jour...",
                    "Vérification des fichiers... {0} %", "Téléchargement : {0} ({1} / {2})",
                    "Serveur de mise à jour injoignable : le jeu n'a pas été vérifié.",
                    "Erreur de mise à jour : ",
                    "Fermez le jeu (PGM.exe) avant la mise à jour, puis cliquez sur Réparer.",
                    "Réparer", "Site et wiki", "Mise à jour du patcher...",
                    "{0} fichier(s) à télécharger ({1})",
                    "Fichier utilisé par un autre programme : " } },
                { "en", new[] { "PLAY", "Settings", "Quit", "Language",
                    "The game is up to date.", "File not found: ",
                    "Unable to change the language: ", "1 window", "{0} windows",
                    "Number of game windows", "Connecting to the update server...",
                    "Checking files... {0} %", "Downloading: {0} ({1} / {2})",
                    "Update server unreachable: the game was not checked.",
                    "Update error: ",
                    "Close the game (PGM.exe) before updating, then click Repair.",
                    "Repair", "Website and wiki", "Updating the patcher...",
                    "{0} file(s) to download ({1})",
                    "File used by another program: " } },
                { "de", new[] { "SPIELEN", "Einstellungen", "Beenden", "Sprache",
                    "Das Spiel ist aktuell.", "Datei nicht gefunden: ",
                    "Sprache kann nicht geändert werden: ", "1 Fenster", "{0} Fenster",
                    "Anzahl der Spielfenster", "Verbindung zum Update-Server...",
                    "Dateien werden geprüft... {0} %", "Download: {0} ({1} / {2})",
                    "Update-Server nicht erreichbar: Das Spiel wurde nicht geprüft.",
                    "Update-Fehler: ",
                    "Schließen Sie das Spiel (PGM.exe) vor dem Update und klicken Sie dann auf Reparieren.",
                    "Reparieren", "Website und Wiki", "Patcher wird aktualisiert...",
                    "{0} Datei(en) herunterzuladen ({1})",
                    "Datei wird von einem anderen Programm verwendet: " } },
                { "es", new[] { "JUGAR", "Configuración", "Salir", "Idioma",
                    "El juego está actualizado.", "Archivo no encontrado: ",
                    "No se puede cambiar el idioma: ", "1 ventana", "{0} ventanas",
                    "Número de ventanas de juego",
                    "Conectando con el servidor de actualizaciones...",
                    "Comprobando archivos... {0} %", "Descargando: {0} ({1} / {2})",
                    "Servidor de actualizaciones inaccesible: el juego no se ha comprobado.",
                    "Error de actualización: ",
                    "Cierra el juego (PGM.exe) antes de actualizar y haz clic en Reparar.",
                    "Reparar", "Web y wiki", "Actualizando el patcher...",
                    "{0} archivo(s) por descargar ({1})",
                    "Archivo usado por otro programa: " } }
            };

        /// <summary>
        /// This array is both the set of language codes ChargerLangues accepts and the
        /// left-to-right order of the flag buttons. Each code must also be a key of Textes,
        /// otherwise Texte falls back to French.
        /// </summary>
        private static readonly string[] OrdreLangues = { "fr", "en", "de", "es" };

        // Intervalle minimal entre deux vérifications complètes des fichiers.
        private static readonly TimeSpan DelaiVerificationComplete =
            TimeSpan.FromHours(24);

        // ------------------------------------------------------------------
        // État et composants
        // ------------------------------------------------------------------
        private readonly string dossier;
        /// <summary>
        /// Stays null when the embedded resource is absent; OnPaint then skips the image and its
        /// fade.
        /// </summary>
        private readonly Image banniere;
        private readonly Font policeTitre, policeTexte;
        private readonly BoutonDA boutonJouer, boutonFenetres, boutonConfig, boutonQuitter, boutonReparer, boutonSite, boutonReduire, boutonFermer;
        private readonly ContextMenuStrip menuFenetres = new ContextMenuStrip();
        private readonly ToolTip infoBulle = new ToolTip();
        /// <summary>
        /// Keyed by language code so that RafraichirDrapeaux can mark the flag of the current
        /// language.
        /// </summary>
        private readonly Dictionary<string, BoutonDA> drapeaux = new Dictionary<string, BoutonDA>();

        /// <summary>
        /// Progress callback that receives the cumulative byte count for the current file. It is
        /// invoked on the worker thread.
        /// </summary>
        private delegate void Avance(long octets);

        private string codeLangue = "fr";
        private int nombreFenetres = 1;
        /// <summary>
        /// Status line drawn by OnPaint. etatTexte keeps the table index it came from so that
        /// AppliquerTextes can translate it again after a language change. It holds -1 when etat is
        /// free text that cannot be translated again.
        /// </summary>
        private string etat = "";
        private int etatTexte = T_CONNEXION;
        /// <summary>
        /// Fraction of the progress bar to fill; OnPaint clamps it to the range 0 to 1.
        /// </summary>
        private float progression;
        /// <summary>
        /// Set by MettreAJour and cleared by FinMiseAJour, both on the UI thread, so a request made
        /// while a run is active is dropped.
        /// </summary>
        private bool enCours;
        /// <summary>
        /// Cursor position inside the form when the left button went down; OnMouseMove uses it to
        /// drag the borderless window.
        /// </summary>
        private Point origineDeplacement;

        /// <summary>
        /// AppliquerTextes sets the captions of every button and menu item, so it must run after
        /// all of them are created. The update starts on Shown, once the window handle exists,
        /// because the worker's BeginInvoke calls need that handle.
        /// </summary>
        public FenetrePatcher()
        {
            // Root for every relative path. MiseAJour cuts this prefix off each scanned file path
            // and then trims any leading separator.
            dossier = AppDomain.CurrentDomain.BaseDirectory;
            policeTitre = new Font("Georgia", 11f);
            policeTexte = new Font("Segoe UI", 9.5f);

            Text = "PGM";
            ClientSize = new Size(Largeur, Hauteur);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Style.FondBas;
            DoubleBuffered = true;
            Font = policeTexte;
            // The icon comes from the patcher's own executable; if extraction fails, the default
            // icon stays.
            try { Icon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location); } catch { }

            // The banner is the embedded resource fond.jpg. The stream is not disposed, because an
            // image made by Image.FromStream needs its stream for as long as the image is used.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("fond.jpg");
            if (s != null) { banniere = Image.FromStream(s); }

            Preparer(boutonJouer = new BoutonDA(), GenreBouton.Dore, 560, 432, 172, 58);
            boutonJouer.Font = new Font("Georgia", 16f, FontStyle.Bold);
            boutonJouer.Click += (s2, e) => Jouer();
            Preparer(boutonFenetres = new BoutonDA(), GenreBouton.Liste, 734, 432, 36, 58);
            boutonFenetres.Font = new Font("Georgia", 10f, FontStyle.Bold);
            // Opens the menu just below the button, shifted so that the menu's right edge lines up
            // with the button's right edge, using the menu's current Width.
            boutonFenetres.Click += (s2, e) =>
                menuFenetres.Show(boutonFenetres, new Point(boutonFenetres.Width - menuFenetres.Width, boutonFenetres.Height));
            menuFenetres.Renderer = new RenduMenuDA();
            menuFenetres.ShowImageMargin = false;
            menuFenetres.ShowCheckMargin = true;
            menuFenetres.Font = new Font("Segoe UI", 10f);
            // Creates one item per possible count, with the text filled in later by
            // AppliquerTextes. Each lambda captures its own copy nombreChoisi, because a C#
            // for-loop variable is shared across iterations and capturing n would give every item
            // its final value.
            for (int n = 1; n <= FenetresMax; n++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                int nombreChoisi = n;
                item.Click += (s2, e) => ChoisirNombreFenetres(nombreChoisi);
                menuFenetres.Items.Add(item);
            }

            Preparer(boutonConfig = new BoutonDA(), GenreBouton.Sombre, 560, 500, 130, 32);
            // Lancer shows a translated error instead of starting anything when config.exe is
            // missing.
            boutonConfig.Click += (s2, e) => Lancer(ExeConfig);
            Preparer(boutonQuitter = new BoutonDA(), GenreBouton.Sombre, 696, 500, 74, 32);
            boutonQuitter.Click += (s2, e) => Close();

            Preparer(boutonSite = new BoutonDA(), GenreBouton.Sombre, 300, 456, 120, 30);
            // Opens the site with the shell's default handler; any failure is ignored.
            boutonSite.Click += (s2, e) => { try { Process.Start(AdresseSite); } catch { } };
            Preparer(boutonReparer = new BoutonDA(), GenreBouton.Sombre, 426, 456, 90, 30);
            // Repair forces a full check, which rehashes every file instead of trusting the cache.
            boutonReparer.Click += (s2, e) => MettreAJour(true);

            Preparer(boutonReduire = new BoutonDA(), GenreBouton.Icone, Largeur - 62, 12, 22, 22);
            boutonReduire.Symbole = "_";
            boutonReduire.Click += (s2, e) => WindowState = FormWindowState.Minimized;
            Preparer(boutonFermer = new BoutonDA(), GenreBouton.Icone, Largeur - 36, 12, 22, 22);
            boutonFermer.Symbole = "x";
            boutonFermer.Click += (s2, e) => Close();

            // ChargerLangues must run first so that the saved language applies to the first
            // captions; it also creates the flag buttons.
            ChargerLangues();
            AppliquerTextes();
            AcceptButton = null;
            // The normal, cache-assisted check starts once the window is on screen.
            Shown += (s2, e) => MettreAJour(false);
        }

        // Positionne un bouton DA et l'ajoute à la fenêtre.
        private void Preparer(BoutonDA bouton, GenreBouton genre, int x, int y, int largeur, int hauteur)
        {
            bouton.Genre = genre;
            bouton.SetBounds(x, y, largeur, hauteur);
            Controls.Add(bouton);
        }

        /// <summary>
        /// Plain combine with no containment check. Download targets go through CheminDansDossier
        /// instead.
        /// </summary>
        private string Chemin(string fichier) { return Path.Combine(dossier, fichier); }

        // Chemin complet d'un fichier du manifeste, qui doit rester dans le dossier du jeu.
        private string CheminDansDossier(string relatif)
        {
            // Adding a trailing separator makes the prefix test exact. With root C:\Game\, the
            // path ..\Game2\x resolves to C:\Game2\x, which starts with C:\Game but not with
            // C:\Game\, so it is rejected.
            string racine = Path.GetFullPath(dossier);
            if (!racine.EndsWith(Path.DirectorySeparatorChar.ToString())) { racine += Path.DirectorySeparatorChar; }
            string complet = Path.GetFullPath(Path.Combine(racine, relatif));
            // GetFullPath has already collapsed any .. segments, so only the resolved location is
            // compared, ignoring case as Windows paths do.
            if (!complet.StartsWith(racine, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(relatif + " : chemin hors du dossier du jeu");
            }
            return complet;
        }

        /// <summary>
        /// Uses the French table when codeLangue is not a key. Each table holds 21 entries, one for
        /// each T_ index from 0 to 20.
        /// </summary>
        private string Texte(int index)
        {
            string[] t;
            if (!Textes.TryGetValue(codeLangue, out t)) { t = Textes["fr"]; }
            return t[index];
        }

        // ------------------------------------------------------------------
        // Langue
        // ------------------------------------------------------------------
        private void ChargerLangues()
        {
            // Any failure to read the language file leaves French selected.
            try
            {
                // The text is split on whitespace and the second word is used. A file reading "X
                // en" selects English, while a single-word file or an unlisted code such as "it"
                // keeps the default.
                string[] mots = File.ReadAllText(Chemin(FichierLangue))
                    .Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if (mots.Length >= 2 && Array.IndexOf(OrdreLangues, mots[1].ToLowerInvariant()) >= 0)
                {
                    codeLangue = mots[1].ToLowerInvariant();
                }
            }
            catch { }

            // Flags are placed every 50 px at y = 458, starting at x = 34: fr at 34, en at 84, de
            // at 134 and es at 184, each 40 px wide.
            int x = 34;
            foreach (string code in OrdreLangues)
            {
                BoutonDA bouton = new BoutonDA();
                bouton.Pays = code;
                Preparer(bouton, GenreBouton.Drapeau, x, 458, 40, 28);
                string codeChoisi = code;
                bouton.Click += (s2, e) => ChangerLangue(codeChoisi);
                drapeaux[code] = bouton;
                x += 50;
            }
            RafraichirDrapeaux();
        }

        /// <summary>
        /// Sets Choisi on the flag whose code equals codeLangue, clears it on the others, and
        /// repaints each flag.
        /// </summary>
        private void RafraichirDrapeaux()
        {
            foreach (KeyValuePair<string, BoutonDA> d in drapeaux)
            {
                d.Value.Choisi = (d.Key == codeLangue);
                d.Value.Invalidate();
            }
        }

        /// <summary>
        /// The choice is written to disk before the UI switches, so the displayed language only
        /// changes once it has been saved. On failure, the error message appears in the language
        /// that is still current.
        /// </summary>
        private void ChangerLangue(string code)
        {
            if (code == codeLangue) { return; }
            try
            {
                // UserData may not exist yet, and WriteAllText does not create folders.
                Directory.CreateDirectory(Chemin("UserData"));
                // Writes the same two-word layout that ChargerLangues reads back, with the code as
                // the second word.
                File.WriteAllText(Chemin(FichierLangue), "1252 " + code);
                codeLangue = code;
                RafraichirDrapeaux();
                AppliquerTextes();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, Texte(T_ERREUR_LANGUE) + ex.Message, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Nombre de clients demandés pour le prochain lancement.
        private void ChoisirNombreFenetres(int nombre)
        {
            // Jouer reads this count when Play is clicked; AppliquerTextes updates the button
            // label and the check marks.
            nombreFenetres = nombre;
            AppliquerTextes();
        }

        private void AppliquerTextes()
        {
            boutonJouer.Text = Texte(T_JOUER);
            // The button shows a multiplication sign followed by the count, for example ×3.
            boutonFenetres.Text = "×" + nombreFenetres;
            infoBulle.SetToolTip(boutonFenetres, Texte(T_NB_FENETRES));
            for (int n = 0; n < menuFenetres.Items.Count; n++)
            {
                ToolStripMenuItem item = (ToolStripMenuItem) menuFenetres.Items[n];
                int nombre = n + 1;
                // Item 1 uses the singular text and the others format the plural with their count,
                // so item 3 reads "3 windows" in English.
                item.Text = (nombre == 1 ? Texte(T_UNE_FENETRE) : string.Format(Texte(T_FENETRES), nombre));
                item.Checked = (nombre == nombreFenetres);
            }
            boutonConfig.Text = Texte(T_CONFIG);
            boutonQuitter.Text = Texte(T_QUITTER);
            boutonReparer.Text = Texte(T_REPARER);
            boutonSite.Text = Texte(T_SITE);
            // Only status lines that came from a table index are translated again. Free text built
            // through Etat, such as progress or errors, keeps its language until the status next
            // changes.
            if (etatTexte >= 0) { etat = Texte(etatTexte); }
            Invalidate();
        }

        // Affiche un état à chaud (thread de mise à jour). `texte` = -1 pour garder
        // l'index précédent ; `avance` < 0 laisse la barre en place.
        private void Etat(int texte, string libre, float avance)
        {
            // Called from the worker thread. BeginInvoke queues the same call on the UI thread
            // without waiting, so the worker never blocks on painting.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => Etat(texte, libre, avance)));
                return;
            }
            // A non-null libre becomes the status as it stands and sets etatTexte to -1, so
            // AppliquerTextes leaves it alone; otherwise the index is kept for later translation.
            etatTexte = (libre == null ? texte : -1);
            etat = libre ?? Texte(texte);

            // A negative avance keeps the bar where it is; the error path in MettreAJour relies on
            // this.
            if (avance >= 0f)
            {
                progression = avance;
            }
            // Repaints only the lower 160-pixel panel and leaves the banner alone.
            Invalidate(new Rectangle(0, HauteurBanniere, Largeur, 160));
        }

        // Fin de vérification/téléchargement.
        private void FinMiseAJour(bool jouable)
        {
            // May be called from the worker, so it switches to the UI thread before touching
            // controls.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => FinMiseAJour(jouable)));
                return;
            }
            enCours = false;
            // Play and the count menu follow the result. Repair is always re-enabled so the user
            // can try again, and Settings depends only on config.exe existing.
            boutonJouer.Enabled = jouable;
            boutonFenetres.Enabled = jouable;
            boutonReparer.Enabled = true;
            boutonConfig.Enabled = File.Exists(Chemin(ExeConfig));
        }

        // ------------------------------------------------------------------
        // Mise à jour
        // ------------------------------------------------------------------
        private void MettreAJour(bool complete)
        {
            // Only reached from button clicks and Shown, both on the UI thread, so this
            // check-then-set on enCours cannot race.
            if (enCours) { return; }
            enCours = true;
            boutonJouer.Enabled = false;
            boutonFenetres.Enabled = false;
            boutonReparer.Enabled = false;
            progression = 0f;

            // If the run throws, the message is shown as free text, the bar stays where it was,
            // and Play is allowed when the game executable exists.
            Thread fil = new Thread(() =>
            {
                try { FinMiseAJour(MiseAJour(complete)); }
                catch (Exception ex)
                {
                    Etat(-1, Texte(T_ERREUR) + ex.Message, -1f);
                    FinMiseAJour(File.Exists(Chemin(ExeJeu)));
                }
            });
            // A background thread lets the process exit even while a download is still running.
            fil.IsBackground = true;
            fil.Start();
        }

        /// <summary>
        /// Creates a new WebClient for each request, with a fixed user agent and UTF-8 for both the
        /// manifest text and the JSON report body.
        /// </summary>
        private static WebClient Client()
        {
            WebClient w = new WebClient();
            w.Headers[HttpRequestHeader.UserAgent] = "PGM-Patcher/1";
            w.Encoding = Encoding.UTF8;
            return w;
        }

        /// <summary>
        /// Runs on the worker thread and returns whether the game may be started. The steps, in
        /// order: fetch the manifest, replace the patcher if its digest differs, load the cache,
        /// scan local files, hash and compare them, queue files that are absent, report
        /// differences, then download. It returns false after a self-update or when the game is
        /// open with files pending, and true when everything is in place.
        /// </summary>
        private bool MiseAJour(bool complete)
        {
            Etat(T_CONNEXION, null, 0f);

            string manifeste;
            try
            {
                // The tick count in the query string makes each request URL unique, so an
                // intermediate cache cannot serve an older manifest.
                using (WebClient w = Client()) { manifeste = w.DownloadString(AdresseManifeste + "?t=" + DateTime.UtcNow.Ticks); }
            }
            catch (WebException)
            {
                // Only a network error counts as offline, and Play then depends on PGM.exe
                // existing. A malformed manifest further down throws instead and ends up in the
                // error path of MettreAJour.
                Etat(T_HORS_LIGNE, null, 0f);
                return File.Exists(Chemin(ExeJeu));
            }

            JavaScriptSerializer json = new JavaScriptSerializer();
            // Lifts the serializer's default length limit so that a large manifest is not
            // rejected.
            json.MaxJsonLength = int.MaxValue;
            // The manifest is expected to hold an "exclusions" array of strings and a "fichiers"
            // array of objects with c (relative path using /), t (size in bytes), h (hex digest)
            // and cfg. A missing key or a wrong type throws.
            Dictionary<string, object> donnees = (Dictionary<string, object>) json.DeserializeObject(manifeste);

            List<string> exclusions = new List<string>();
            foreach (object motif in (object[]) donnees["exclusions"])
            {
                // Patterns are lowercased because EstExclu also lowercases the path.
                exclusions.Add(((string) motif).ToLowerInvariant());
            }

            Dictionary<string, FichierServeur> fichiersServeur =
                new Dictionary<string, FichierServeur>(StringComparer.OrdinalIgnoreCase);
            // Entries are keyed by path ignoring case, so a path listed twice keeps its last
            // entry. A non-zero cfg marks a file that is only checked for presence, never hashed.
            foreach (object element in (object[]) donnees["fichiers"])
            {
                Dictionary<string, object> f = (Dictionary<string, object>) element;
                FichierServeur fs = new FichierServeur();
                fs.Chemin = (string) f["c"];
                fs.Taille = Convert.ToInt64(f["t"]);
                // The digest is lowercased so it compares equal to the lowercase hex that
                // Empreinte produces.
                fs.Empreinte = ((string) f["h"]).ToLowerInvariant();
                fs.Configuration = Convert.ToInt32(f["cfg"]) != 0;
                fichiersServeur[fs.Chemin] = fs;
            }

            // Le patcher se remplace lui-même puis redémarre.
            string exe = Assembly.GetExecutingAssembly().Location;
            // The patcher's entry is looked up by its bare file name, so it only matches a
            // manifest entry at the folder root.
            string nomExe = Path.GetFileName(exe);
            FichierServeur patcher;
            if (fichiersServeur.TryGetValue(nomExe, out patcher) && !patcher.Configuration
                && Empreinte(exe, null) != patcher.Empreinte)
            {
                Etat(T_MISE_A_JOUR_PATCHER, null, 0f);
                string nouveau = exe + ".new";
                // The new copy is downloaded and verified beside the executable before anything is
                // moved, so a failed download leaves the running patcher in place.
                Telecharger(patcher, nouveau, null);
                string ancien = exe + ".old";
                // A running executable can be renamed but not overwritten, so it moves to .old and
                // the new file takes its name. Any earlier .old is deleted first, because
                // File.Move fails when the target exists.
                if (File.Exists(ancien)) { File.Delete(ancien); }
                File.Move(exe, ancien);
                File.Move(nouveau, exe);
                // Starts the new patcher and closes this one. Returning false keeps Play disabled
                // while the form closes.
                Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = dossier, UseShellExecute = false });
                BeginInvoke(new MethodInvoker(Close));
                return false;
            }
            // After a self-update, the next run finds .old no longer in use and removes it. A
            // failure is ignored and the delete is tried again on the next run.
            try { if (File.Exists(exe + ".old")) { File.Delete(exe + ".old"); } } catch { }

            // LireCache switches complete to true when the cache is missing or unreadable, or when
            // its full-check stamp is more than 24 hours old.
            Dictionary<string, string[]> cache = LireCache(ref complete);
            // Rebuilt from scratch during the run, so entries for files no longer scanned or no
            // longer listed drop out when it is written.
            Dictionary<string, string[]> nouveauCache =
                new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

            List<string> locaux = new List<string>();
            // Scans everything under the game folder. Each path becomes relative and /-separated
            // before the exclusion patterns are applied, for example C:\Game\data\a.pak becomes
            // data/a.pak.
            foreach (string fichier in Directory.GetFiles(dossier, "*", SearchOption.AllDirectories))
            {
                string relatif = fichier.Substring(dossier.Length).TrimStart('\\', '/').Replace('\\', '/');
                if (!EstExclu(relatif, exclusions)) { locaux.Add(relatif); }
            }

            long totalVerif = 0, verifie = 0;
            foreach (string relatif in locaux)
            {
                // Adds up the sizes of scanned files that the manifest lists; the total is the
                // denominator of the verification percentage.
                if (fichiersServeur.ContainsKey(relatif)) { totalVerif += new FileInfo(Chemin(relatif)).Length; }
            }

            List<FichierServeur> aTelecharger = new List<FichierServeur>();
            List<Dictionary<string, object>> modifies = new List<Dictionary<string, object>>();
            List<Dictionary<string, object>> ajouts = new List<Dictionary<string, object>>();
            // Records every scanned path so that the later pass can find manifest files that are
            // absent locally.
            HashSet<string> vus = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (string relatif in locaux)
            {
                vus.Add(relatif);
                FileInfo info = new FileInfo(Chemin(relatif));
                FichierServeur fs;
                if (!fichiersServeur.TryGetValue(relatif, out fs))
                {
                    // Files missing from the manifest are reported as additions along with their
                    // own digest; the cache file is left out.
                    if (!relatif.Equals(FichierCache, StringComparison.OrdinalIgnoreCase))
                    {
                        ajouts.Add(Rapport(relatif, info.Length, Empreinte(info.FullName, null)));
                    }
                }
                else if (!fs.Configuration)
                {
                    // The cache key is the size plus the last-write ticks, so a change to either
                    // forces a rehash. A 1048576-byte file written at tick T has the key
                    // "1048576|T".
                    string cle = info.Length + "|" + info.LastWriteTimeUtc.Ticks;
                    // Bytes verified before this file; progress callbacks add this file's partial
                    // count to it.
                    long debut = verifie;
                    string[] connu;
                    string empreinte;
                    // A cached digest is used only outside a full check, and only when the stored
                    // key matches exactly.
                    if (!complete && cache.TryGetValue(relatif, out connu) && connu[0] == cle)
                    {
                        empreinte = connu[1];
                    }
                    else
                    {
                        // The callback runs on the worker thread about every 16 MiB read, updating
                        // both the percentage and the bar.
                        empreinte = Empreinte(info.FullName, lu =>
                            Etat(-1, string.Format(Texte(T_VERIFICATION), Pourcent(debut + lu, totalVerif)),
                                 Fraction(debut + lu, totalVerif)));
                    }
                    verifie += info.Length;
                    Etat(-1, string.Format(Texte(T_VERIFICATION), Pourcent(verifie, totalVerif)), Fraction(verifie, totalVerif));
                    // Every verified file goes into the new cache with its local digest, including
                    // files that differ; a file downloaded later has its entry replaced.
                    nouveauCache[relatif] = new[] { cle, empreinte };
                    // Compares the size as well as the digest. Either difference queues the
                    // server's version and records the local state for the report.
                    if (info.Length != fs.Taille || empreinte != fs.Empreinte)
                    {
                        aTelecharger.Add(fs);
                        modifies.Add(Rapport(relatif, info.Length, empreinte));
                    }
                }
            }

            foreach (FichierServeur fs in fichiersServeur.Values)
            {
                // Manifest files that were never scanned are queued, except the patcher itself,
                // which the self-update step handles.
                if (!vus.Contains(fs.Chemin) && !fs.Chemin.Equals(nomExe, StringComparison.OrdinalIgnoreCase))
                {
                    // A cfg file is fetched only when it is missing; any other unseen file is
                    // always fetched.
                    if (!fs.Configuration || !File.Exists(Chemin(fs.Chemin))) { aTelecharger.Add(fs); }
                }
            }

            // Signale au serveur les fichiers locaux ajoutés ou modifiés.
            if (ajouts.Count > 0 || modifies.Count > 0)
            {
                // The report body is {ajouts: [...], modifies: [...]}, and each entry carries c, t
                // and h, like a manifest entry.
                Dictionary<string, object> rapport = new Dictionary<string, object>();
                rapport["ajouts"] = ajouts;
                rapport["modifies"] = modifies;
                string corps = json.Serialize(rapport);
                // Sent from a thread-pool thread so the update never waits for it; any error is
                // ignored.
                ThreadPool.QueueUserWorkItem(etatFil =>
                {
                    try
                    {
                        using (WebClient w = Client())
                        {
                            w.Headers[HttpRequestHeader.ContentType] = "application/json";
                            w.UploadString(AdresseRapport, "POST", corps);
                        }
                    }
                    catch { }
                });
            }

            if (aTelecharger.Count > 0)
            {
                // The game may hold the files open, so the run stops before downloading anything.
                // The cache is still saved, so the next attempt can skip rehashing.
                if (JeuOuvert())
                {
                    Etat(T_JEU_OUVERT, null, 0f);
                    EcrireCache(nouveauCache, complete);
                    return false;
                }

                // The download total comes from the manifest sizes, not from response lengths.
                long total = 0, recuTotal = 0;
                foreach (FichierServeur fs in aTelecharger) { total += fs.Taille; }
                Etat(-1, string.Format(Texte(T_A_TELECHARGER), aTelecharger.Count, Taille(total)), 0f);

                foreach (FichierServeur fs in aTelecharger)
                {
                    long debut = recuTotal;
                    // Manifest paths use /, so they are converted and checked for containment. A
                    // path that leaves the game folder throws and aborts the whole run.
                    string cible = CheminDansDossier(fs.Chemin.Replace('/', '\\'));
                    string nom = Path.GetFileName(fs.Chemin);
                    // Progress covers all files together. With files of 10, 20 and 30 MB, halfway
                    // through the second one the bar shows (10 + 10) / 60 ≈ 0.33.
                    Telecharger(fs, cible, recu =>
                        Etat(-1, string.Format(Texte(T_TELECHARGEMENT), nom, Taille(debut + recu), Taille(total)),
                             Fraction(debut + recu, total)));
                    // The running total advances by the manifest size, not by the bytes received.
                    recuTotal += fs.Taille;
                    FileInfo info = new FileInfo(cible);
                    // Caches the new file's key with the manifest digest, which Telecharger has
                    // already verified, so the next run does not hash it again.
                    nouveauCache[fs.Chemin] = new[] { info.Length + "|" + info.LastWriteTimeUtc.Ticks, fs.Empreinte };
                }
            }

            // Only a full check moves the cache's full-check stamp forward.
            EcrireCache(nouveauCache, complete);
            Etat(T_A_JOUR, null, 1f);
            return true;
        }

        /// <summary>
        /// Builds a report entry with the same c, t and h keys as a manifest entry.
        /// </summary>
        private static Dictionary<string, object> Rapport(string chemin, long taille, string empreinte)
        {
            Dictionary<string, object> f = new Dictionary<string, object>();
            f["c"] = chemin; f["t"] = taille; f["h"] = empreinte;
            return f;
        }

        /// <summary>
        /// Matching ignores case because both the patterns and the path are lowercase. A pattern
        /// ending in / excludes a folder prefix, so "logs/" excludes "logs/a.txt". Any other
        /// pattern must match the whole path, and a pattern without / also matches the bare file
        /// name at any depth, so "*.log" excludes "data/run.log".
        /// </summary>
        private static bool EstExclu(string chemin, List<string> motifs)
        {
            string c = chemin.ToLowerInvariant();
            foreach (string m in motifs)
            {
                if (m.EndsWith("/")) { if (c.StartsWith(m)) { return true; } continue; }
                if (Correspond(c, m) || (m.IndexOf('/') < 0 && Correspond(c.Substring(c.LastIndexOf('/') + 1), m))) { return true; }
            }
            return false;
        }

        // Motif de style shell : « * » et « ? » ne franchissent pas « / ».
        private static bool Correspond(string texte, string motif)
        {
            string expression = "^" + Regex.Escape(motif)
                .Replace("\\*", "[^/]*").Replace("\\?", "[^/]") + "$";
            return Regex.IsMatch(texte, expression);
        }

        // Empreinte SHA-256 d'un fichier.
        private static string Empreinte(string fichier, Avance avance)
        {
            // Opens the file with shared read, write and delete access so that a file open
            // elsewhere can still be hashed, and reads it in 1 MiB blocks.
            using (SHA256 sha = new SHA256CryptoServiceProvider())
            using (FileStream flux = new FileStream(fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 1 << 20))
            {
                byte[] data = new byte[1 << 20];
                long lu = 0;
                int n, compteur = 0;
                while ((n = flux.Read(data, 0, data.Length)) > 0)
                {
                    sha.TransformBlock(data, 0, n, null, 0);
                    lu += n;
                    // Progress is reported every 16 blocks, about every 16 MiB, with the
                    // cumulative count, so a file under 16 MiB triggers no callback.
                    if (avance != null && ++compteur % 16 == 0) { avance(lu); }
                }
                // An empty final block completes the hash after all data has gone through
                // TransformBlock.
                sha.TransformFinalBlock(data, 0, 0);
                StringBuilder sb = new StringBuilder(64);
                // Each byte becomes two lowercase hex digits, giving 64 characters for the 32-byte
                // digest.
                foreach (byte b in sha.Hash) { sb.Append(b.ToString("x2")); }
                return sb.ToString();
            }
        }

        // Télécharge un fichier puis en vérifie l'empreinte avant de le remplacer.
        private void Telecharger(FichierServeur fs, string cible, Avance avance)
        {
            // Each path segment is escaped separately and joined with /, so "data/my file.pak"
            // becomes ".../fichiers/data/my%20file.pak".
            string url = AdresseFichiers;
            string[] morceaux = fs.Chemin.Split(new[] { '/' });
            for (int i = 0; i < morceaux.Length; i++)
            {
                url += (i > 0 ? "/" : "") + Uri.EscapeDataString(morceaux[i]);
            }

            // Creates the target folder, since a new file may live in a folder that does not exist
            // yet.
            Directory.CreateDirectory(Path.GetDirectoryName(cible));
            // The temporary file sits beside the target, so a half-written download never replaces
            // the real file and the final move stays in the same folder.
            string tmp = cible + ".pgmtmp";

            // Downloads at most twice. A digest mismatch on the first attempt triggers a retry,
            // and a second mismatch deletes the temporary file and throws. Network errors are not
            // retried and propagate to the caller.
            for (int essai = 1; ; essai++)
            {
                HttpWebRequest r = (HttpWebRequest) WebRequest.Create(url);
                r.UserAgent = "PGM-Patcher/1";
                // Allows 30 s to get the response and 60 s for each read or write on the stream.
                r.Timeout = 30000;
                r.ReadWriteTimeout = 60000;
                using (HttpWebResponse rep = (HttpWebResponse) r.GetResponse())
                using (Stream flux = rep.GetResponseStream())
                using (FileStream f = new FileStream(tmp, FileMode.Create, FileAccess.Write,
                                                     FileShare.None, 1 << 20))
                {
                    byte[] data = new byte[1 << 16];
                    long recu = 0;
                    int n, compteur = 0;
                    while ((n = flux.Read(data, 0, data.Length)) > 0)
                    {
                        f.Write(data, 0, n);
                        recu += n;
                        // Reports progress every 32 reads of up to 64 KiB each, roughly every 2
                        // MiB.
                        if (avance != null && ++compteur % 32 == 0) { avance(recu); }
                    }
                }

                // The digest is checked after all streams are closed, so it covers the complete
                // written file.
                if (Empreinte(tmp, null) == fs.Empreinte) { break; }
                if (essai >= 2)
                {
                    File.Delete(tmp);
                    throw new IOException(fs.Chemin + " : fichier recu incomplet ou modifie");
                }
            }

            try
            {
                // Clears attributes such as read-only so the delete can succeed, then moves the
                // verified file in. A locked or protected target becomes a translated message
                // naming the path.
                if (File.Exists(cible)) { File.SetAttributes(cible, FileAttributes.Normal); File.Delete(cible); }
                File.Move(tmp, cible);
            }
            catch (IOException) { throw new IOException(Texte(T_FICHIER_BLOQUE) + fs.Chemin); }
            catch (UnauthorizedAccessException) { throw new IOException(Texte(T_FICHIER_BLOQUE) + fs.Chemin); }
        }

        /// <summary>
        /// Finds processes named like the game executable. One counts as the game when its main
        /// module is this folder's PGM.exe, and a process that cannot be inspected also counts as
        /// running.
        /// </summary>
        private bool JeuOuvert()
        {
            string attendu = Chemin(ExeJeu);
            foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ExeJeu)))
            {
                try { if (String.Equals(proc.MainModule.FileName, attendu, StringComparison.OrdinalIgnoreCase)) { return true; } }
                catch { return true; }
            }
            return false;
        }

        /// <summary>
        /// The first line, "complet &lt;ticks&gt;", records when the last full check ran, and each
        /// following line holds "path&lt;tab&gt;key&lt;tab&gt;digest". Substring(8) skips the
        /// 8-character prefix. complete becomes true when the header is missing or unparsable, when
        /// more than 24 hours have passed since it, or when the file cannot be read.
        /// </summary>
        private Dictionary<string, string[]> LireCache(ref bool complete)
        {
            Dictionary<string, string[]> cache = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string[] lignes = File.ReadAllLines(Chemin(FichierCache), Encoding.UTF8);
                long depuis;
                if (lignes.Length == 0 || !lignes[0].StartsWith("complet ")
                    || !long.TryParse(lignes[0].Substring(8), out depuis)
                    || DateTime.UtcNow - new DateTime(depuis, DateTimeKind.Utc) > DelaiVerificationComplete)
                {
                    complete = true;
                }
                for (int i = 1; i < lignes.Length; i++)
                {
                    string[] m = lignes[i].Split('\t');
                    // Lines without exactly three fields are skipped, and a repeated path keeps
                    // its last line.
                    if (m.Length == 3) { cache[m[0]] = new[] { m[1], m[2] }; }
                }
            }
            catch { complete = true; }
            return cache;
        }

        /// <summary>
        /// After a full check the stamp is set to now. Otherwise the previous stamp is copied from
        /// the existing file, so quick checks never delay the next full one: a full check at time A
        /// keeps A through later quick runs until 24 hours after A.
        /// </summary>
        private void EcrireCache(Dictionary<string, string[]> cache, bool complete)
        {
            try
            {
                long depuis = DateTime.UtcNow.Ticks;
                if (!complete)
                {
                    string[] lignes = File.Exists(Chemin(FichierCache))
                        ? File.ReadAllLines(Chemin(FichierCache), Encoding.UTF8) : new string[0];
                    if (lignes.Length > 0 && lignes[0].StartsWith("complet ")) { long.TryParse(lignes[0].Substring(8), out depuis); }
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("complet ").Append(depuis).Append('\n');
                foreach (KeyValuePair<string, string[]> m in cache)
                {
                    sb.Append(m.Key).Append('\t').Append(m.Value[0]).Append('\t').Append(m.Value[1]).Append('\n');
                }
                // Written without a byte order mark. Write errors are ignored, and the next run
                // then simply rehashes.
                File.WriteAllText(Chemin(FichierCache), sb.ToString(), new UTF8Encoding(false));
            }
            catch { }
        }

        /// <summary>
        /// Clamped to 1, and an empty total gives 1, so a run with nothing to verify or download
        /// shows a full bar. For example, 30 of 120 gives 0.25.
        /// </summary>
        private static float Fraction(long fait, long total)
        {
            return (total > 0) ? Math.Min(1f, (float) fait / total) : 1f;
        }

        private static int Pourcent(long fait, long total)
        {
            // Truncates rather than rounds, so 0.999 shows as 99.
            return (int) (Fraction(fait, total) * 100f);
        }

        // Taille lisible en Ko, Mo ou Go.
        private static string Taille(long octets)
        {
            // Below 1 MiB, whole Ko by integer division (1536 bytes gives "1 Ko"). Below 1 GiB,
            // one decimal in Mo (1572864 gives 1.5 Mo), otherwise two decimals in Go. The decimal
            // separator follows the current culture.
            if (octets < 1048576L) { return (octets / 1024L) + " Ko"; }
            if (octets < 1073741824L) { return (octets / 1048576.0).ToString("0.0") + " Mo"; }
            return (octets / 1073741824.0).ToString("0.00") + " Go";
        }

        // ------------------------------------------------------------------
        // Lancement du jeu
        // ------------------------------------------------------------------
        // Ouvre toutes les fenêtres de jeu demandées, en attendant le démarrage
        // de chacune avant la suivante ; le patcher se referme à la fin.
        private void Jouer()
        {
            string chemin = Chemin(ExeJeu);
            if (!File.Exists(chemin))
            {
                MessageBox.Show(this, Texte(T_INTROUVABLE) + ExeJeu, Text,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The window hides at once, and nombre is copied so a later change cannot affect this
            // launch. The thread waits between clients but not after the last one, then closes the
            // form on the UI thread.
            Hide();
            int nombre = nombreFenetres;
            Thread fil = new Thread(() =>
            {
                for (int n = 0; n < nombre; n++)
                {
                    // Started through the shell from the game folder. Process.Start may return
                    // null in that mode, and AttendreDemarrage accepts that.
                    Process jeu = Process.Start(new ProcessStartInfo(chemin)
                        { WorkingDirectory = dossier, UseShellExecute = true });
                    if (n < nombre - 1) { AttendreDemarrage(jeu); }
                }
                BeginInvoke(new MethodInvoker(Close));
            });
            fil.IsBackground = true;
            fil.Start();
        }

        // Bloque jusqu'à l'affichage de la fenêtre du jeu, pour rythmer
        // l'ouverture des fenêtres suivantes.
        private static void AttendreDemarrage(Process jeu)
        {
            if (jeu == null) { return; }
            try
            {
                Stopwatch temps = Stopwatch.StartNew();
                // Polls every 200 ms for a main window, stopping after 30 s or when the process
                // exits, then waits up to 20 s for the game to become idle for input. Errors from
                // either step are swallowed, and the 1.5 s margin applies in every case.
                while (temps.ElapsedMilliseconds < AttenteFenetreMax && !jeu.HasExited)
                {
                    jeu.Refresh();
                    if (jeu.MainWindowHandle != IntPtr.Zero) { break; }
                    Thread.Sleep(200);
                }
                if (!jeu.HasExited) { jeu.WaitForInputIdle(AttenteDemarrageMax); }
            }
            catch (InvalidOperationException) { }
            catch (System.ComponentModel.Win32Exception) { }
            Thread.Sleep(MargeApresDemarrage);
        }

        // Lance un utilitaire (configuration).
        private void Lancer(string exe)
        {
            // Shows a translated error when the utility is missing; otherwise starts it through
            // the shell from the game folder.
            string chemin = Chemin(exe);
            if (!File.Exists(chemin))
            {
                MessageBox.Show(this, Texte(T_INTROUVABLE) + exe, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Process.Start(new ProcessStartInfo(chemin) { WorkingDirectory = dossier, UseShellExecute = true });
        }

        // ------------------------------------------------------------------
        // Fenêtre sans bordure
        // ------------------------------------------------------------------
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A left press stores the cursor's offset inside the form, which is the anchor for
            // dragging.
            if (e.Button == MouseButtons.Left) { origineDeplacement = e.Location; }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Moves the form by the cursor's movement away from the press point; because the
                // form follows the cursor, e stays near that point.
                Location = new Point(Location.X + e.X - origineDeplacement.X,
                                     Location.Y + e.Y - origineDeplacement.Y);
            }
            base.OnMouseMove(e);
        }

        // ------------------------------------------------------------------
        // Dessin du panneau d'accueil
        // ------------------------------------------------------------------
        protected override void OnPaint(PaintEventArgs e)
        {
            // Paints in layers: panel gradient, banner, banner fade, separator and frame, labels,
            // then the progress bar on top.
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // Fond du panneau et bandeau.
            using (LinearGradientBrush lb = new LinearGradientBrush(
                       new Rectangle(0, HauteurBanniere, Largeur, 160), Style.FondHaut, Style.FondBas, 90f))
            {
                g.FillRectangle(lb, 0, HauteurBanniere, Largeur, 160);
            }
            if (banniere != null)
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // Crops the source to the banner's 2:1 shape from the top, so a 1600×1200 image
                // uses its top 800 rows. A shorter image uses its full height and is stretched.
                int hauteurRecadree = Math.Min(banniere.Height, (banniere.Width * HauteurBanniere) / Largeur);
                g.DrawImage(banniere, new Rectangle(0, 0, Largeur, HauteurBanniere),
                            new Rectangle(0, 0, banniere.Width, hauteurRecadree), GraphicsUnit.Pixel);
                // Fondu de la partie basse de la banderole vers le panneau.
                Rectangle fondu = new Rectangle(0, 340, Largeur, 60);
                // The gradient's rectangle extends one pixel beyond the filled band above and
                // below, so the band from row 340 to 400 lies inside the gradient, going from
                // transparent to alpha 230.
                Rectangle accordFondu = new Rectangle(0, fondu.Y - 1, Largeur, fondu.Height + 2);
                using (LinearGradientBrush fl = new LinearGradientBrush(accordFondu,
                           Color.FromArgb(0, Style.FondHaut), Color.FromArgb(230, Style.FondHaut), 90f))
                {
                    g.FillRectangle(fl, fondu);
                }
            }

            Style.Separateur(g, 40, HauteurBanniere, 720);
            Style.Cadre(g, new Rectangle(0, 0, Largeur, Hauteur));

            // Libellés sous la banderole.
            TextRenderer.DrawText(g, Texte(T_LANGUE).ToUpperInvariant(), policeTitre,
                new Point(34, 428), Style.Or);
            // EndEllipsis cuts long status lines, and NoPrefix draws & literally instead of
            // treating it as a mnemonic.
            TextRenderer.DrawText(g, etat, policeTexte, new Rectangle(34, 500, 500, 20), Style.Texte,
                TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

            // Barre d'avancement.
            Rectangle rail = new Rectangle(34, 524, 480, 10);
            using (SolidBrush sb = new SolidBrush(Color.FromArgb(6, 5, 4)))
                g.FillRectangle(sb, rail);
            // The fill stays inside the 1-pixel border: progression 0.5 gives (480 - 2) × 0.5 =
            // 239 px, and values outside 0 to 1 are clamped.
            int w = (int) ((rail.Width - 2) * Math.Max(0f, Math.Min(1f, progression)));
            if (w > 0)
            {
                using (LinearGradientBrush lb = new LinearGradientBrush(rail, Style.OrClair, Style.OrSombre, 90f))
                    g.FillRectangle(lb, rail.X + 1, rail.Y + 1, w, rail.Height - 2);
            }
            using (Pen p = new Pen(Style.Bronze, 1f)) { g.DrawRectangle(p, rail); }
        }
    }
}
