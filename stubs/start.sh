#!/usr/bin/env bash
# Builds AcarsControl with the AcarsLog stand-in into build/, starts the server stand-in
# (stubs/UploadServer) on 127.0.0.1 and runs the program; the server stops with the window.
# Usage: bash stubs/start.sh [port] [token]   (defaults: 5000 TOKEN123)
set -e
cd "$(dirname "$0")/.."
port=${1:-5000}
token=${2:-TOKEN123}
out=build

for project in src/AcarsControlApp stubs/AcarsLog stubs/UploadServer; do
  dotnet build "$project" -nologo -v q -clp:ErrorsOnly -o "$out"
done
cd "$out"

if [ ! -f config.json ]; then
  cat > config.json <<JSON
{
  "FlightNumberOverride": "WTTEST",
  "PilotId": "PILOT001",
  "ServerUrl": "http://127.0.0.1:$port/lormerex/fl_verification/fl_acars_upload.php",
  "UploadAtEnd": false,
  "Division": "WDE",
  "FromIcao": "EDDF",
  "ToIcao": "EDDM",
  "Url": "",
  "UserId": "",
  "ProfileUrl": ""
}
JSON
fi

mono UploadServer.exe "$port" "$token" &
server=$!
trap 'kill $server' EXIT
mono AcarsControl.exe
