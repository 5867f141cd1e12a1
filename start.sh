#!/usr/bin/env bash
# Starts NXAppTemplate (the Windows Forms program, under Mono) with what it needs from stubs/:
# the Windows command stand-ins (stubs/WinCommands: ping, arp, hosts) first on PATH, MONO_IOMAP=all
# for the code's backslash paths, Xvfb when no display is set, and two NX device stand-ins
# (NXDeviceStandIn.exe serve) on 127.0.0.21 (NX-0021) and 127.0.0.22 (NX-0022), port 80 (needs root),
# started before the window and stopped after it closes.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -v q -nologo 002_NXAppTemplate/NXAppTemplate.csproj
dotnet build -v q -nologo stubs/NXDeviceStandIn/NXDeviceStandIn.csproj
export PATH="$PWD/stubs/WinCommands:$PATH" MONO_IOMAP=all
device=stubs/NXDeviceStandIn/bin/Debug/net48/NXDeviceStandIn.exe
mono "$device" serve 127.0.0.21 NX0021 & device_21=$!
mono "$device" serve 127.0.0.22 NX0022 & device_22=$!
trap 'kill "$device_21" "$device_22" 2>/dev/null || true' EXIT
app=002_NXAppTemplate/bin/Debug/net48/NXAppTemplate.exe
if [ -n "${DISPLAY:-}" ]; then mono "$app"; else xvfb-run -a mono "$app"; fi
