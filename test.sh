#!/usr/bin/env bash
# Builds everything and runs every test (windows under a virtual X display).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
stubs/sqlserver/start.sh
dotnet build HISClinic.sln -v q -nologo
xvfb-run -a dotnet test tests/HISClinic.Tests/HISClinic.Tests.csproj --no-build -v q -nologo
