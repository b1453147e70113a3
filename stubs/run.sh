#!/usr/bin/env bash
# Runs the updater or its tests beside three stand-in devices (stubs/DeviceStandIn), inside two
# network namespaces of their own, so that no discovery traffic leaves this machine. As root:
#   stubs/run.sh test   builds, then runs the tests under Xvfb
#   stubs/run.sh app    builds, then starts the program on $DISPLAY
set -eu
cd "$(dirname "$0")/.."
mode=${1:-}
case "$mode" in
  test|app) ;;
  *) echo "usage: stubs/run.sh test|app" >&2; exit 2 ;;
esac
export DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1 MONO_IOMAP=all
dotnet build tests -nologo -v q

pids=""
cleanup() {
  [ -z "$pids" ] || kill $pids 2>/dev/null || true
  ip netns del fwu-host 2>/dev/null || true
  ip netns del fwu-dev 2>/dev/null || true
}
cleanup
trap cleanup EXIT

# fwu-host (10.123.0.1) holds the program, the tests and Xvfb; fwu-dev holds the devices.
ip netns add fwu-host
ip netns add fwu-dev
ip link add fwu-h type veth peer name fwu-d
ip link set fwu-h netns fwu-host
ip link set fwu-d netns fwu-dev
ip -n fwu-host addr add 10.123.0.1/24 dev fwu-h
for n in 11 12 13; do ip -n fwu-dev addr add 10.123.0.$n/24 dev fwu-d; done
for ns in fwu-host fwu-dev; do ip -n $ns link set lo up; done
ip -n fwu-host link set fwu-h up
ip -n fwu-dev link set fwu-d up

# One stand-in a device: ip serial class version.
while read -r device; do
  ip netns exec fwu-dev mono stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe $device &
  pids="$pids $!"
done <<'DEVICES'
10.123.0.11 S6-0001 SLICE_6 1.0.0
10.123.0.12 S6A-0002 SLICE_6_AIR 1.0.0
10.123.0.13 PRO-0003 SLICE_PRO_DB 1.0.0
DEVICES
export DEVICE_PIDS="${pids# }"
sleep 1

if [ "$mode" = test ]; then
  ip netns exec fwu-host xvfb-run -a dotnet test tests --no-build "${@:2}"
else
  ip netns exec fwu-host mono src/bin/Debug/net48/SLICE_FirmwareUpdater.exe
fi
