#!/usr/bin/env bash
# Stand-in for the update server: serves launcher.zip (the stand-in launcher and a data file) on 127.0.0.1:PORT.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
dir=$(mktemp -d)
mkdir -p "$dir/pack/data" "$dir/www"
mcs -out:"$dir/pack/solnoRix-Launcher.exe" "$stubs/Launcher.cs"
echo 2 > "$dir/pack/data/version.txt"
cd "$dir/pack"
python3 -m zipfile -c ../www/launcher.zip solnoRix-Launcher.exe data
cd ../www
exec python3 -m http.server "$1" --bind 127.0.0.1
