#!/usr/bin/env bash
# Builds the solution, loads the database and runs every test under Mono.
# Ends with one line "N passed, N failed"; exits non-zero when a test fails.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Obbevo.sln -nologo -clp:ErrorsOnly
bash db/setup.sh
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner=$(ls -d "$packages"/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
mkdir -p tests/results
set +e
mono "$runner" tests/bin/Debug/net48/Obbevo.Tests.dll -noshadow -nologo -xml tests/results/results.xml
set -e
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse("tests/results/results.xml").getroot().find("assembly")
total, failed, skipped = (int(a.get(k)) for k in ("total", "failed", "skipped"))
failed += int(a.get("errors") or 0)
print(f"{total - failed - skipped} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
sys.exit(1 if failed or total == 0 else 0)
PY
