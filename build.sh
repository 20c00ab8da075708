#!/usr/bin/env bash
# Builds every project of the repo, then runs the tests under Mono (they need a display: see README).
set -e
cd "$(dirname "$0")"
dotnet build All.slnx
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Debug/net48/Tests.dll -noshadow
