#!/usr/bin/env bash
# Builds the site into web/bin and the SQL Server stand-in into stubs/SqlServer/bin.
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
dotnet build "$root/gzcc.csproj" -nologo -v q
dotnet build "$root/stubs/SqlServer/SqlServer.csproj" -nologo -v q
