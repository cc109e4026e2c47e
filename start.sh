#!/usr/bin/env bash
# Starts the program: the SQL Server stand-in, the database restored through the setup action
# when it is not there yet, then HISClinic.exe from bin/ (under xvfb-run when there is no display).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
stubs/sqlserver/start.sh
[ -f bin/HISClinic.exe ] || dotnet build HISClinic.sln -v q -nologo
if ! MYSQL_PWD=${SA_PASSWORD:-sa123456} mariadb -h 127.0.0.1 -u "${SA_LOGIN:-sa}" -e "USE HISClinic" 2>/dev/null; then
  (cd bin && mono installutil.exe DBSetupAction.dll /DBSERVER=127.0.0.1 /UID="${SA_LOGIN:-sa}" /PWD="${SA_PASSWORD:-sa123456}")
fi
cd bin
if [ -n "${DISPLAY:-}" ]; then exec mono HISClinic.exe; else exec xvfb-run -a mono HISClinic.exe; fi
