#!/bin/bash
# Builds the whole solution and runs the tests (under a virtual X display for the browsers).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build RalmeNex.sln -nodeReuse:false
log=$(mktemp)
# the tests keep the user's data and the VirtualBox stand-in's state in folders of their own
export XDG_DATA_HOME=$(mktemp -d) VBOX_STANDIN_HOME=$(mktemp -d)
for project in RalmeNex.Unit.Tests/RalmeNex.Unit.Tests.csproj RalmeNex.VirtualBox.Unit.Tests/RalmeNex.VirtualBox.Unit.Tests.csproj; do
  xvfb-run -a -s "-screen 0 1920x1200x24" dotnet test "$project" --no-build --logger "console;verbosity=normal" 2>&1 | tee -a "$log"
done
python3 - "$log" <<'PY'
import re, sys
text = open(sys.argv[1]).read()
p = sum(int(x) for x in re.findall(r'^\s+Passed:\s+(\d+)', text, re.M))
f = sum(int(x) for x in re.findall(r'^\s+Failed:\s+(\d+)', text, re.M))
print(f'tests: {p} passed, {f} failed')
PY
