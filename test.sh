#!/usr/bin/env bash
# Builds everything and runs the tests under Mono and Xvfb (the README's build-and-test command).
set -euo pipefail
cd "$(dirname "$0")"
bash stubs/WindowsHost/setup.sh
dotnet build ICTDiagTool.slnx -nologo -v quiet
cd out/ICTDiagTool.Tests
xvfb-run -a -s "-screen 0 1400x900x24" env MONO_IOMAP=all mono '.\ICTDiagTool.Tests.exe'
