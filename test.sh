#!/usr/bin/env bash
# Installs what this machine lacks, starts the stand-ins, builds everything and runs the tests
# under Mono in a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/setup.sh
dotnet build -nologo -v q tests/VigiaApi.Tests/VigiaApi.Tests.csproj
paquetes=$(dotnet nuget locals global-packages -l | sed -n 's/^global-packages: //p')
xvfb-run -a -s "-screen 0 1280x1024x24" \
    mono "$paquetes/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/VigiaApi.Tests/bin/Debug/net48/VigiaApi.Tests.dll -noshadow
