#!/usr/bin/env bash
# Builds, starts the Guardian API stand-in on 127.0.0.1:5080, runs the phone with its console screen,
# and stops the API when the phone quits.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Guardian.slnx -nologo -v q
dotnet stubs/GuardianApi/bin/Debug/net10.0/GuardianApi.dll --urls http://127.0.0.1:5080 > "${TMPDIR:-/tmp}/guardian-api.log" 2>&1 &
api=$!
trap 'kill $api 2>/dev/null' EXIT
until curl -s -o /dev/null http://127.0.0.1:5080/token; do sleep 0.2; done
dotnet stubs/Phone/bin/Debug/net10.0/Phone.dll
