#!/usr/bin/env bash
# Starts the helper here as the web's link would, against the stand-ins in stubs/ (the web server
# and the receipt printer), with Xvfb and trayer as display and tray area when there is no display.
# Stops what it started when the helper ends. Usage: ./start.sh [PORT]   (default 5080)
set -euo pipefail
cd "$(dirname "$0")"
top=$(pwd) port=${1:-5080}
run=$top/.run
mkdir -p "$run"

need=()
for p in mono:mono-devel Xvfb:xvfb trayer:trayer socat:socat gcc:gcc; do
  command -v "${p%%:*}" >/dev/null || need+=("${p#*:}")
done
[ -d /usr/share/fonts/truetype/nanum ] || need+=(fonts-nanum)
if [ ${#need[@]} -gt 0 ]; then
  sudo=; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq "${need[@]}"
fi

dotnet build VelneMexHelper.slnx -nologo -v q -clp:ErrorsOnly
exe_dir=$top/VelneMex.Helper.Tray/bin/Debug/net48

# On Windows the installer writes install.json; here the loopback origin of the stand-in server.
settings=${XDG_DATA_HOME:-$HOME/.local/share}/Telbenex/GwHelper
mkdir -p "$settings"
[ -f "$settings/install.json" ] ||
  printf '{"allowedOrigins":["http://127.0.0.1:%s"],"devAllowHttp":true}\n' "$port" > "$settings/install.json"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
if [ -z "${DISPLAY:-}" ]; then
  rm -f "$run/display"
  Xvfb -displayfd 3 -screen 0 1280x800x24 3>"$run/display" >"$run/xvfb.log" 2>&1 & pids+=($!)
  until [ -s "$run/display" ]; do sleep 0.2; done
  export DISPLAY=:$(cat "$run/display")
  trayer --edge bottom --align right --widthtype pixel --width 120 --height 24 >"$run/trayer.log" 2>&1 & pids+=($!)
fi

gcc -shared -fPIC -O2 -o "$run/modemlines.so" stubs/printer/modemlines.c -ldl
stubs/printer/printer.sh "$exe_dir" COM3 "$run/COM3.bin" & pids+=($!)

: >"$run/server.log"
dotnet stubs/HelperServer/bin/Debug/net10.0/HelperServer.dll --port "$port" >>"$run/server.log" 2>&1 & pids+=($!)
for _ in $(seq 60); do
  launch=$(grep -m1 -o 'telbenex-gw://[^ ]*' "$run/server.log" || true)
  [ -n "$launch" ] && break
  kill -0 "${pids[-1]}" 2>/dev/null || { cat "$run/server.log"; exit 1; }
  sleep 0.5
done
[ -n "$launch" ] || { cat "$run/server.log"; exit 1; }
echo "display $DISPLAY, server log $run/server.log, printer bytes $run/COM3.bin"

cd "$exe_dir"
LD_PRELOAD=$run/modemlines.so mono VelneMexHelperTray.exe "$launch"
