#!/usr/bin/env bash
# Builds the solution, starts the stand-ins the tests need on 127.0.0.1 (SQL Server/LocalDB on
# 14330, FTP on 2121, HTTP on 18080), runs the tests under Mono and stops the stand-ins by their
# process ids. Usage: bash tests/run.sh [xunit.console options]
set -u
cd "$(dirname "$0")/.."
dotnet build RalveRel.sln -nologo -v q -clp:ErrorsOnly || exit 1

work=$(mktemp -d)
export RALVEREL_WORK="$work" XDG_DATA_HOME="$work/data"
# No sound card here: the kiosk's sounds go to ALSA's null device.
printf 'pcm.!default { type null }\n' > "$work/asound.conf"
export ALSA_CONFIG_PATH="$work/asound.conf"
mkdir -p "$work/ftp"
pids=""
trap 'kill $pids 2>/dev/null; wait 2>/dev/null' EXIT
/usr/bin/python3 stubs/sqlserver/sqlserver.py --port 14330 --data "$work/sql" \
    --schema LocalDB=src/Database/LocalDB.sql --schema DB_RALVEREL=src/Database/DB_RALVEREL.sql 2>"$work/sqlserver.log" &
pids="$pids $!"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -d "$work/ftp" -u '<FTP_USER>' -P '<FTP_PASSWORD>' -w 2>"$work/ftp.log" &
pids="$pids $!"
/usr/bin/python3 stubs/http/server.py --port 18080 --dir "$work/http" 2>"$work/http.log" &
pids="$pids $!"
for port in 14330 2121 18080; do
    for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.1; done
done

packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: *//')
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/RalveRel.Tests/bin/Debug/net48/RalveRel.Tests.dll -noshadow -parallel none "$@"
