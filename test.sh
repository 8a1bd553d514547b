#!/usr/bin/env bash
# Builds every part and runs all tests under Mono and Xvfb; the runner's report goes to
# bin/test-results.xml.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Rennetor.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" bin/*.Tests/*.Tests.dll -noshadow -parallel none -xml bin/test-results.xml
