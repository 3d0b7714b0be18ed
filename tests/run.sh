#!/usr/bin/env bash
# Builds EBL, its stand-ins and its tests, then runs the tests under Mono on a 192 DPI Xvfb screen.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/EBL.Tests.csproj -nologo -v q
export MONO_IOMAP=all XENVIRONMENT="$PWD/stubs/Xresources"
timeout 900 xvfb-run -a -s "-screen 0 600x900x24" mono \
  ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Debug/net48/EBL.Tests.dll -noshadow
