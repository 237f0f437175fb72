#!/usr/bin/env bash
# Builds everything, starts the local ports hub (stubs/PortsHub) and SeldeRix.Desktop pointed at it:
# the desktop's data in a new throwaway folder, SSL_CERT_FILE naming the hub's certificate, and the
# PowerShell stand-in (stubs/powershell) first on PATH. Needs a display (DISPLAY). Extra preferences may be
# given as JSON members in SELDERIX_PREFERENCES, e.g. '"language":"en","webGameView":"list"'.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$(mktemp -d)
port=${HUB_PORT:-8443}
hub=https://localhost:$port
dotnet build "$root/SeldeRix.sln" -nologo -v q
dotnet "$root/stubs/PortsHub/bin/Debug/net8.0/PortsHub.dll" "$root/stubs/PortsHub/data" "$port" "$run/hub.pem" > "$run/hub.log" 2>&1 &
trap 'kill $!' EXIT
until [ -s "$run/hub.pem" ] && (exec 3<>"/dev/tcp/localhost/$port") 2>/dev/null; do sleep 0.5; done
mkdir -p "$run/data/SeldeRix"
cat > "$run/data/SeldeRix/preferences.json" <<JSON
{"catalogUrl":"$hub/ports/catalog.json","webGamesUrl":"$hub/ports/webgames.json","gitHubApiUrl":"$hub/",
 "updateManifestUrl":"$hub/ports/update.json","gamesFolder":"$run/games"${SELDERIX_PREFERENCES:+,$SELDERIX_PREFERENCES}}
JSON
echo "SeldeRix data: $run/data/SeldeRix"
XDG_DATA_HOME="$run/data" SSL_CERT_FILE="$run/hub.pem" PATH="$root/stubs/powershell:$PATH" \
  dotnet "$root/src/SeldeRix.Desktop/bin/Debug/net8.0/SeldeRix.Desktop.dll"
