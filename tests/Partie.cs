using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Un dossier servi par le serveur stand-in de stubs/, un dossier de jeu neuf qui ne tient que
    // le patcher et sa configuration, et le patcher ouvert dans un domaine dont la base et la
    // configuration sont celles de ce dossier, comme « mono Patcher.exe » l'y ouvrirait.
    public class Partie : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";
        public readonly string Racine = Path.Combine(Path.GetTempPath(), "pgm-" + Guid.NewGuid().ToString("N"));
        public readonly string Servi, Jeu;
        public readonly int Port;
        private Process serveur;
        private Pilote patcher;

        public Partie()
        {
            Servi = Racine + "/servi/";
            Jeu = Racine + "/jeu/";
            Directory.CreateDirectory(Servi + "Data");
            Directory.CreateDirectory(Jeu);
            File.Copy(Bin + "PGM.exe", Servi + "PGM.exe");
            File.Copy(Bin + "PGM.exe", Servi + "config.exe");
            File.WriteAllText(Servi + "Data/carte.dat", "carte du jeu");
            File.WriteAllText(Servi + "options.ini", "PleinEcran=0");
            File.WriteAllText(Servi + "configuration.txt", "options.ini");
            File.WriteAllText(Servi + "exclusions.txt", "UserData/\n*.log\nPatcher.exe.config");
            File.Copy(Bin + "Patcher.exe", Jeu + "Patcher.exe");
            File.Copy(Bin + "InterfaceDA.dll", Jeu + "InterfaceDA.dll");
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            Port = ((IPEndPoint) libre.LocalEndpoint).Port;
            libre.Stop();
            File.WriteAllText(Jeu + "Patcher.exe.config", "<configuration><appSettings><add key=\"Serveur\" value=\""
                + Adresse + "\" /></appSettings></configuration>");
        }

        public string Adresse { get { return "http://127.0.0.1:" + Port; } }

        public void Servir()
        {
            serveur = Process.Start(new ProcessStartInfo("mono", "\"" + Bin + "ServeurPatch.exe\" " + Port + " \"" + Servi + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            Attendre(() => { try { new WebClient().DownloadString(Adresse); return true; } catch (WebException) { return false; } });
        }

        public Pilote Ouvrir()
        {
            if (patcher != null) { patcher.Fermer(); }
            AppDomainSetup reglages = new AppDomainSetup { ApplicationBase = Jeu, ConfigurationFile = Jeu + "Patcher.exe.config" };
            AppDomain domaine = AppDomain.CreateDomain("jeu", null, reglages);
            patcher = (Pilote) domaine.CreateInstanceFromAndUnwrap(Bin + "Tests.dll", typeof(Pilote).FullName);
            patcher.Ouvrir();
            return patcher;
        }

        public static void Attendre(Func<bool> condition, int secondes = 30)
        {
            Stopwatch temps = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(temps.Elapsed.TotalSeconds < secondes, "délai dépassé");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            if (patcher != null) { patcher.Fermer(); }
            if (serveur != null) { serveur.Kill(); }
            Process.Start("pkill", "-f " + Racine).WaitForExit();
            Directory.Delete(Racine, true);
        }
    }

    // Vit dans le domaine du jeu : y crée la fenêtre du patcher, puis agit sur son propre fil.
    public class Pilote : MarshalByRefObject
    {
        private Form fenetre;
        public bool Ferme;

        public void Ouvrir()
        {
            ManualResetEvent montre = new ManualResetEvent(false);
            Thread fil = new Thread(() =>
            {
                fenetre = (Form) Activator.CreateInstance(Assembly.Load("Patcher").GetType("Patcher.FenetrePatcher"), true);
                fenetre.Shown += (s, e) => montre.Set();
                Application.Run(fenetre);
                Ferme = true;
            });
            fil.SetApartmentState(ApartmentState.STA);
            fil.IsBackground = true;
            fil.Start();
            montre.WaitOne(30000);
        }

        public static T Champ<T>(object o, string nom)
        {
            return (T) o.GetType().GetField(nom, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }

        public static object Appeler(object o, string methode, params object[] args)
        {
            return o.GetType().GetMethod(methode, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
        }

        // Exécute sur le fil de la fenêtre une action sans capture et en rend le résultat.
        public object Faire(Func<Form, object> action)
        {
            return fenetre.Invoke(new Func<object>(() => action(fenetre)));
        }

        public string Etat { get { return (string) Faire(f => Champ<string>(f, "etat")); } }

        // Attend la fin de la vérification en cours, puis rend l'état affiché.
        public string Fin()
        {
            for (int i = 0; i < 600 && (bool) Faire(f => Champ<bool>(f, "enCours")); i++) { Thread.Sleep(100); }
            return Etat;
        }

        public bool Actif(string bouton)
        {
            return (bool) Faire(f => Champ<Control>(f, bouton).Enabled);
        }

        public string Texte(string bouton)
        {
            return (string) Faire(f => Champ<Control>(f, bouton).Text);
        }

        // Clic sans attendre : une boîte de message ouverte par le clic ne bloque pas le test.
        public void Cliquer(string bouton)
        {
            fenetre.BeginInvoke(new MethodInvoker(() => Appeler(Champ<Control>(fenetre, bouton), "OnClick", EventArgs.Empty)));
        }

        // Texte de la boîte de message ouverte, qui est refermée ; null sans boîte.
        public string Message()
        {
            return (string) Faire(f =>
            {
                foreach (Form boite in Application.OpenForms)
                {
                    if (boite != f) { boite.Close(); return Champ<string>(boite, "msgbox_text"); }
                }
                return null;
            });
        }

        // Referme la fenêtre une fois la vérification en cours finie.
        public void Fermer()
        {
            if (!Ferme) { Fin(); fenetre.Invoke(new MethodInvoker(fenetre.Close)); }
        }
    }
}
