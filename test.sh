#!/usr/bin/env bash
# Builds everything and runs the tests under Mono in a virtual X display.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build FacebookConnector.slnx -c Release
export MONO_BROWSER_ENGINE=webkit
xvfb-run -a mono bin/Release/xunit.console.exe bin/Release/FacebookCommunity.Tests.dll -parallel none -noshadow
