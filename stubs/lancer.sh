#!/usr/bin/env bash
# Démarre le patcher contre les stand-ins de stubs/ : construit tout, remplit un dossier servi
# (le jeu et l'outil de réglages stand-in, un fichier de données, un fichier de configuration),
# prépare un dossier de jeu vide, lance le serveur stand-in, puis le patcher ; arrête le serveur
# quand le dernier patcher du dossier de jeu se ferme. Usage : bash stubs/lancer.sh [DOSSIER_DE_TRAVAIL]
set -e
racine=$(cd "$(dirname "$0")/.." && pwd)
bin=bin/Debug/net48
dotnet build "$racine/Patcher.slnx" -nologo -v q
travail=$(realpath "${1:-$(mktemp -d)}")
servi=$travail/servi
jeu=$travail/jeu
mkdir -p "$servi/Data" "$jeu"
cp "$racine/stubs/PGM/$bin/PGM.exe" "$servi/PGM.exe"
cp "$servi/PGM.exe" "$servi/config.exe"
echo "Carte du jeu" > "$servi/Data/carte.dat"
printf '[Affichage]\nPleinEcran=0\n' > "$servi/options.ini"
echo options.ini > "$servi/configuration.txt"
printf 'UserData/\n*.log\nPatcher.exe.config\n' > "$servi/exclusions.txt"
cp "$racine/src/Patcher/$bin/Patcher.exe" "$racine/src/Patcher/$bin/InterfaceDA.dll" "$jeu/"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
cat > "$jeu/Patcher.exe.config" <<FIN
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <appSettings>
    <add key="Serveur" value="http://127.0.0.1:$port" />
  </appSettings>
</configuration>
FIN
mono "$racine/stubs/ServeurPatch/$bin/ServeurPatch.exe" "$port" "$servi" &
serveur=$!
trap 'kill $serveur' EXIT
sleep 1
echo "Dossier de jeu : $jeu"
cd "$jeu"
MONO_IOMAP=all mono Patcher.exe
# Le patcher qui s'est mis à jour se relance (mono DOSSIER/Patcher.exe) : attendre qu'il se ferme aussi.
while pgrep -f "$jeu/Patcher.exe" > /dev/null; do sleep 1; done
