#!/usr/bin/env bash
# Builds the updater, then runs it as users do (mono under xvfb-run) against the stand-in update server.
cd "$(dirname "$0")/.." || exit 1
dotnet build src >/dev/null || { echo "build failed"; exit 1; }
exe=$PWD/src/bin/Debug/net48/Updater.exe
tmp=$(mktemp -d)
port=8765
TMPDIR=$tmp stubs/update-server.sh "$port" >"$tmp/server.log" 2>&1 &
server=$!
trap 'kill $server; rm -rf "$tmp"' EXIT
until (: </dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
passed=0 failed=0 bad=

expect() { eval "$1" || { echo "  not true: $1"; bad=1; }; }
finish() {
  if [ "$bad" ]; then failed=$((failed + 1)); echo "FAIL $1"; else passed=$((passed + 1)); echo "ok $1"; fi
  bad=
}
# Runs the updater in folder $1 with UPDATE_URL naming path $2 of the server; its output goes to $1.out.
update() {
  (cd "$1" && UPDATE_URL=http://127.0.0.1:$port/$2 timeout 60 xvfb-run -a mono "$exe" >"$1.out" 2>&1)
}

d=$tmp/update
mkdir -p "$d/.launcher/extracted"
touch "$d/.launcher/extracted/stale.txt"
cp "$(command -v sleep)" "$d/solnoRix-Launcher"
(cd "$d" && exec ./solnoRix-Launcher 60) &
old=$!
update "$d" launcher.zip
expect "[ $? = 0 ]"
kill $old 2>/dev/null
wait $old 2>/dev/null
expect "[ $? = 137 ]" # killed by the updater, not by the line above
for i in $(seq 50); do [ -e "$d/launcher.log" ] && break; sleep 0.2; done
expect "grep -q 'solnoRix-Launcher started' '$d/launcher.log'"
expect "[ -f '$d/solnoRix-Launcher.exe' ] && [ -f '$d/version.txt' ]"
expect "[ ! -e '$d/stale.txt' ] && [ ! -e '$d/.launcher' ]"
finish update

d=$tmp/missing
mkdir "$d"
update "$d" missing.zip
expect "[ $? = 0 ]"
expect "grep -q 404 '$d.out'"
expect "[ -z \"\$(ls -A '$d')\" ]" # nothing copied, no launcher started, no .launcher left
d=$tmp/update # holds the launcher that the update brought
update "$d" missing.zip
for i in $(seq 50); do [ "$(grep -c started "$d/launcher.log")" = 2 ] && break; sleep 0.2; done
expect "[ \$(grep -c started '$d/launcher.log') = 2 ]" # started again after the failed download
finish "failed download"

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
