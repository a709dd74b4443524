#!/usr/bin/env bash
# Builds the monitor, the stand-ins, the host program and the tests, and runs all tests under
# Mono with a virtual display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build FBlockMonitor.slnx -nologo -v quiet
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
log=$(mktemp)
status=0
xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" tests/FBlockMonitor.Tests/bin/Debug/net48/FBlockMonitor.Tests.dll -noappdomain -parallel none | tee "$log" || status=$?
summary=$(grep -E "Total: [0-9]+" "$log" | tail -1)
[ -n "$summary" ] || exit 1
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
echo "$((total - failed)) passed, $((failed + errors)) failed"
[ "$status" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$errors" -eq 0 ] && [ "$total" -gt 0 ]
