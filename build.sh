#!/usr/bin/env bash
# Builds the five parts, the stand-ins in stubs/ and the tests, then runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
out=build/Tests

dotnet build TransPhone.slnx -c Debug -nologo -v q

# native stand-ins of the Windows and Apple libraries, next to the assemblies that load them
for lib in stubs/*/; do
  src=$(ls "$lib"*.c 2>/dev/null) || continue
  gcc -shared -fPIC -O1 -o "$out/lib$(basename "$lib")_standin.so" $src
done

# the program's data folder (ConfigReg.ini, logs) starts empty for each run
export MONO_IOMAP=all XDG_CONFIG_HOME="$PWD/$out/home/.config"
rm -rf "$out/home"
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
status=0
mono "$runner" "$out/Tests.dll" -noshadow -xml "$out/results.xml" || status=$?
python3 - "$out/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
