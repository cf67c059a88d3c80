#!/usr/bin/env bash
# Installs what is missing, builds both libraries and runs all tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"

SUDO=""
[ "$(id -u)" -eq 0 ] || SUDO="sudo"

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v npm >/dev/null || missing+=(npm)
if [ ${#missing[@]} -gt 0 ]; then
	$SUDO apt-get update -q
	DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q "${missing[@]}"
fi

# jQuery and YUI 2, embedded into Valbeto.Glow.dll by its build.
[ -d node_modules/jquery ] && [ -d node_modules/yui2 ] || npm ci --no-audit --no-fund

dotnet build tests/Valbeto.Tests.csproj -c Release -nologo -v q

packages="$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')"
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/Valbeto.Tests.dll
