#!/usr/bin/env bash
# Stand-in for the receipt printer on a COM port: a pty whose other end is linked as COMn in the
# helper's working folder, with every byte the helper writes to it appended to a file. Mono's
# SerialPort opens it only with modemlines.so (modemlines.c, built by start.sh) in LD_PRELOAD.
# Usage: printer.sh FOLDER [COMn] [FILE]    (FILE defaults to FOLDER/COMn.bin)
set -euo pipefail
folder=$1 port=${2:-COM3}
out=${3:-$folder/$port.bin}
exec socat -u "PTY,link=$folder/$port,rawer" "OPEN:$out,creat,append"
