#!/usr/bin/env bash
# Installs what is missing (Mono, the FTP server), builds every part, starts the SQL Server
# stand-in and the FTP server that the tests use, and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
sudo=; [ "$(id -u)" = 0 ] || sudo=sudo

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
/usr/bin/python3 -c 'import pyftpdlib' 2>/dev/null || missing+=(python3-pyftpdlib)
if [ ${#missing[@]} -gt 0 ]; then
    $sudo apt-get update -qq
    $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}"
fi
# The update task downloads from ftp://updates.example: point the name at this machine.
grep -qw updates.example /etc/hosts || echo '127.0.0.1 updates.example' | $sudo tee -a /etc/hosts >/dev/null

dotnet build BackEnd.sln

run=$(mktemp -d)
mkdir -p "$run/ftp/upload"
echo "1.0.1" > "$run/ftp/upload/version.txt"
echo "setup 1.0.1" > "$run/ftp/upload/cyreFen.Management.Automation.msi"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$run/intelliPaper.db" 001_intelliPaper/src/DB/schema.sql > "$run/sqlserver.log" 2>&1 &
servers=$!
$sudo /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -u '<ftp-user>' -P '<ftp-password>' -d "$run/ftp" > "$run/ftp.log" 2>&1 &
servers="$servers $!"
trap 'kill $servers 2>/dev/null || true' EXIT
for port in 1433 21; do
    for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done

FTP_ROOT="$run/ftp" dotnet test tests/BackEnd.Tests --no-build
