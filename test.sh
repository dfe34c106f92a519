#!/bin/bash
# Builds the whole solution and runs the tests (under a virtual X display for the browsers).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RalmeNex.sln -nodeReuse:false
xvfb-run -a -s "-screen 0 1920x1200x24" dotnet test 002_RalmeNexUnitTests/RalmeNex.Unit.Tests.csproj --no-build --logger "console;verbosity=normal" 2>&1 | tee /tmp/ralmenex-test.log
python3 - /tmp/ralmenex-test.log <<'PY'
import re, sys
text = open(sys.argv[1]).read()
p = sum(int(x) for x in re.findall(r'Passed:\s+(\d+)', text))
f = sum(int(x) for x in re.findall(r'Failed:\s+(\d+)', text))
print(f'tests: {p} passed, {f} failed')
PY
