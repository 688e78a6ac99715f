#!/usr/bin/env bash
# Builds everything and runs all tests under Mono, starting what they need first: the PostgreSQL
# cluster (example/db.sh) and the example site (example/start.sh), which it stops again.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")"
export MONO_IOMAP=all
dotnet build tests/Tests.csproj -nologo -v q
bash example/db.sh
bash example/start.sh
trap 'bash example/start.sh stop' EXIT
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
result="$(mktemp -d)/results.xml"
status=0
mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow -xml "$result" "$@" || status=$?
python3 - "$result" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0)), a.get('skipped')))
PY
exit $status
