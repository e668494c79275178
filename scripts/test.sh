#!/usr/bin/env bash
# On a clean checkout: installs what is missing from Debian's packages, builds the site and the stand-ins,
# and runs the tests (which host their own copies of the site).
set -eu
root=$(cd "$(dirname "$0")/.." && pwd)
packages="mono-devel mono-fastcgi-server4 nginx-light libgdiplus python3-aiosmtpd"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
"$root/scripts/build.sh"
dotnet test "$root/tests/gzcc.Tests.csproj"
