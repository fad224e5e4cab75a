#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono and Xvfb; ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build GridPartition.sln -nologo -v q || exit 1
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
results=$(mktemp -d)
# Mono's file dialogs open on the Desktop folder and complain while it is missing.
export HOME="$results"
mkdir -p "$HOME/Desktop"
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/tests.dll -noshadow -xml "$results/results.xml" "$@"
code=$?
passed=$(grep -o 'passed="[0-9]*"' "$results/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' "$results/results.xml" 2>/dev/null | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
[ "$code" -eq 0 ] && [ -n "$passed" ]
