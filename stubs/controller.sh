#!/usr/bin/env bash
# Starts or stops the controller stand-in (FocuserController) on a pseudo-terminal, which socat
# links to a port name such as /dev/ttyUSB9 (a /dev/ttyUSB<n> name shows in the port lists).
# Builds the pty shim that mono needs to open a pty as a serial port (see ptyshim/ptyshim.c).
#   controller.sh start [PORT] [--log FILE] [--rate STEPS_PER_SECOND]
#   controller.sh stop [PORT]
#   controller.sh shim      prints the path of the shim for LD_PRELOAD
set -e
here=$(cd "$(dirname "$0")" && pwd)
shim="$here/ptyshim/ptyshim.so"
[ "$shim" -nt "$here/ptyshim/ptyshim.c" ] || gcc -shared -fPIC -O2 -o "$shim" "$here/ptyshim/ptyshim.c" -ldl
action=$1
port=${2:-/dev/ttyUSB9}
pidfile="${TMPDIR:-/tmp}/focuser-standin-$(basename "$port").pid"
case "$action" in
start)
    shift 2 || shift $#
    exe="$here/FocuserController/bin/Debug/net48/FocuserController.exe"
    [ -f "$exe" ] || dotnet build -v q "$here/FocuserController/FocuserController.csproj" >&2
    "$0" stop "$port"
    socat PTY,link="$port",raw,echo=0 EXEC:"mono $exe $*" </dev/null >/dev/null 2>&1 &
    echo $! > "$pidfile"
    for _ in $(seq 100); do [ -e "$port" ] && break; sleep 0.05; done
    [ -e "$port" ]
    ;;
stop)
    if [ -f "$pidfile" ]; then
        kill "$(cat "$pidfile")" 2>/dev/null || true
        for _ in $(seq 100); do [ -e "$port" ] || break; sleep 0.05; done
        rm -f "$pidfile"
    fi
    ;;
shim)
    echo "$shim"
    ;;
*)
    echo "usage: $0 start|stop [PORT] [--log FILE] [--rate STEPS_PER_SECOND] | shim" >&2
    exit 2
    ;;
esac
