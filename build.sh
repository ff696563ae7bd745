#!/usr/bin/env bash
# Builds every part into bin/ and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
make -s -C stubs/device
dotnet build Security.sln -v q -nologo
runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
set +e
# The tests run on a device of their own (the device stand-in's CE_ROOT), so bin/ keeps no device of theirs.
export CE_ROOT=$(mktemp -d)
# Under the window manager the programs run under (README): its title bar's close is the device's "ok".
MONO_IOMAP=all xvfb-run -a -s "-screen 0 480x640x24" sh -c 'matchbox-window-manager -use_titlebar yes & sleep 1; mono "$0" bin/Security.Tests.dll -noshadow -parallel none' "$runner" | tee bin/test-output.txt
status=${PIPESTATUS[0]}
rm -rf "$CE_ROOT"
set -e
summary=$(grep -E 'Total: [0-9]+' bin/test-output.txt | tail -n 1)
total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
exit "$status"
