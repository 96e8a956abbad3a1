// Stand-in du serveur de mise à jour du jeu, qui n'est pas disponible ici.
// Usage : mono ServeurPatch.exe PORT DOSSIER (écoute sur 127.0.0.1 seulement).
// Sert le manifeste calculé à chaque demande depuis les fichiers de DOSSIER, ces fichiers,
// et une page pour « Site et wiki » ; ajoute chaque rapport du patcher à DOSSIER/rapports.log.
// L'exploitant écrit dans DOSSIER, une entrée par ligne : exclusions.txt (motifs que le patcher
// ne vérifie pas) et configuration.txt (fichiers du joueur, envoyés seulement s'ils manquent).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace ServeurPatch
{
    internal static class Program
    {
        // Fichiers de l'exploitant, jamais servis.
        private static readonly string[] Reserves = { "exclusions.txt", "configuration.txt", "rapports.log" };

        private static void Main(string[] args)
        {
            string dossier = Path.GetFullPath(args[1]).TrimEnd(Path.DirectorySeparatorChar);
            HttpListener ecoute = new HttpListener();
            ecoute.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            ecoute.Start();
            Console.WriteLine("Serveur de mise à jour : http://127.0.0.1:" + args[0] + "/ -> " + dossier);
            while (true)
            {
                HttpListenerContext c = ecoute.GetContext();
                try { Repondre(c, dossier); }
                catch (Exception ex) { Console.WriteLine(ex.Message); c.Response.StatusCode = 500; }
                c.Response.Close();
            }
        }

        private static void Repondre(HttpListenerContext c, string dossier)
        {
            string chemin = c.Request.Url.AbsolutePath;
            string relatif = chemin.StartsWith("/patch/fichiers/") ? Uri.UnescapeDataString(chemin.Substring(16)) : null;
            byte[] corps;
            if (chemin == "/patch/manifeste.php")
            {
                corps = Encoding.UTF8.GetBytes(Manifeste(dossier));
                c.Response.ContentType = "application/json; charset=utf-8";
            }
            else if (chemin == "/patch/rapport.php" && c.Request.HttpMethod == "POST")
            {
                string rapport = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                File.AppendAllText(Path.Combine(dossier, "rapports.log"), rapport + "\n");
                Console.WriteLine("Rapport : " + rapport);
                corps = new byte[0];
            }
            else if (relatif != null && Fichiers(dossier).Contains(relatif))
            {
                corps = File.ReadAllBytes(Path.Combine(dossier, relatif));
            }
            else if (chemin == "/")
            {
                corps = Encoding.UTF8.GetBytes("<html><body><h1>Site et wiki</h1></body></html>");
                c.Response.ContentType = "text/html; charset=utf-8";
            }
            else
            {
                c.Response.StatusCode = 404;
                return;
            }
            c.Response.OutputStream.Write(corps, 0, corps.Length);
        }

        // Chemins relatifs, séparés par « / », des fichiers servis.
        private static List<string> Fichiers(string dossier)
        {
            return Directory.GetFiles(dossier, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(dossier.Length + 1).Replace('\\', '/'))
                .Where(r => !Reserves.Contains(r)).OrderBy(r => r, StringComparer.Ordinal).ToList();
        }

        private static string[] Lignes(string dossier, string nom)
        {
            string fichier = Path.Combine(dossier, nom);
            return File.Exists(fichier)
                ? File.ReadAllLines(fichier).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray()
                : new string[0];
        }

        private static string Manifeste(string dossier)
        {
            string[] configuration = Lignes(dossier, "configuration.txt");
            List<object> fichiers = new List<object>();
            foreach (string relatif in Fichiers(dossier))
            {
                string complet = Path.Combine(dossier, relatif);
                string empreinte;
                using (SHA256 sha = SHA256.Create())
                using (FileStream flux = File.OpenRead(complet))
                {
                    empreinte = string.Concat(sha.ComputeHash(flux).Select(b => b.ToString("x2")));
                }
                Dictionary<string, object> f = new Dictionary<string, object>();
                f["c"] = relatif; f["t"] = new FileInfo(complet).Length; f["h"] = empreinte;
                f["cfg"] = configuration.Contains(relatif, StringComparer.OrdinalIgnoreCase) ? 1 : 0;
                fichiers.Add(f);
            }
            Dictionary<string, object> manifeste = new Dictionary<string, object>();
            manifeste["exclusions"] = Lignes(dossier, "exclusions.txt");
            manifeste["fichiers"] = fichiers;
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(manifeste);
        }
    }
}
