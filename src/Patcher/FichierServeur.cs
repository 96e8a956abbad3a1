namespace Patcher
{
    // Fichier du jeu tel que le décrit le manifeste du serveur de mise à jour.
    internal class FichierServeur
    {
        public string Chemin;       // Chemin relatif, séparé par « / ».
        public long Taille;         // Taille en octets.
        public string Empreinte;    // SHA-256 en hexadécimal minuscule.
        public bool Configuration;  // Modifiable par le joueur : téléchargé seulement s'il manque.
    }
}
