#!/usr/bin/env bash
# Starts the stand-ins, then the watchdog's window on $DISPLAY.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/setup.sh
dotnet build -nologo -v q src/VigiaApi.csproj
exec mono src/bin/Debug/net48/VigiaApi.exe
