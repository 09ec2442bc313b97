#!/usr/bin/env bash
# Starts the launcher under Mono against the update-server stand-in on a free loopback port.
# Usage: [VERSION=1.0.1] [NOTE=…] bash start.sh [FILE_NAME]
# It publishes VERSION of the app stand-in into $RELEASE first. FILE_NAME (say SecondEye_abc123_steam)
# runs a copy of the launcher under that name, so that it carries a setup code and a store.
set -euo pipefail
cd "$(dirname "$0")"
release=${RELEASE:-/tmp/secondeye-release}
dotnet build -v q -nologo src
dotnet build -v q -nologo stubs/app
python3 stubs/publish.py "$release" "${VERSION:-1.0.0}" "${NOTE:-First release of the app stand-in.}" stubs/app/bin/Debug/net48/SecondEye.exe
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
python3 -m http.server --bind 127.0.0.1 --directory "$release" "$port" >/dev/null 2>&1 &
trap 'kill $!' EXIT
exe=src/bin/Debug/net48/${1:-SecondEye}.exe
[ -z "${1:-}" ] || { cp src/bin/Debug/net48/SecondEye.exe "$exe"; cp src/bin/Debug/net48/SecondEye.exe.config "$exe.config"; }
LAUNCHER_API=http://127.0.0.1:$port MONO_IOMAP=all mono "$exe"
