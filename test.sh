#!/usr/bin/env bash
# Builds the launcher and its tests, then runs the tests under Mono inside a virtual display.
# Prints the runner's result as the plain line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/Launcher.Tests/Launcher.Tests.csproj -c Release -nologo -v q || exit 1
out=tests/Launcher.Tests/bin/Release/net48
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
log=$(mktemp)
# Mono's file dialog keeps its last folder under $HOME/.mono; a fresh home keeps a folder that is
# gone since from failing the import test.
home=$(mktemp -d)
HOME=$home timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" "$out/Launcher.Tests.dll" -noshadow -noappdomain -parallel none "$@" 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
total=$(grep -oE 'Total: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'Failed: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'Errors: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
skipped=$(grep -oE 'Skipped: [0-9]+' "$log" | tail -1 | grep -oE '[0-9]+')
rm -rf "$log" "$home"
failed=$(( ${failed:-0} + ${errors:-0} ))
echo "$(( ${total:-0} - failed - ${skipped:-0} )) passed, $failed failed"
[ "$status" -eq 0 ] && [ "${total:-0}" -gt 0 ] && [ "$failed" -eq 0 ]
