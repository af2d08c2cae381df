#!/bin/sh
# Stand-in for the till's Windows printers (receipt printer, receipt image printer, card printer):
# CUPS queues on this machine. Starts the CUPS scheduler (Debian's `cups`) when it is not running,
# then makes one raw queue per NAME=PORT argument, sending each job unchanged to a printer on
# 127.0.0.1:PORT (as a network printer's raw port 9100 takes it). stubs/printer_capture.py plays
# those printers and keeps each job in a file, so what was printed can be read back.
#
# Usage (as root): sh stubs/printers.sh [NAME=PORT ...]
#   default: Receipt=9100 ReceiptImage=9101 Card=9102
# Then:      python3 stubs/printer_capture.py --dir /tmp/printers Receipt=9100 ReceiptImage=9101 Card=9102
# Remove a queue with `lpadmin -x NAME`. Mono's System.Drawing.Printing lists the queues as the
# installed printers.
set -eu

if ! lpstat -r 2>/dev/null | grep -q 'is running'; then
  mkdir -p /run/cups
  # Another caller may be starting it at the same moment; the wait below settles it.
  /usr/sbin/cupsd || true
  i=0
  until lpstat -r 2>/dev/null | grep -q 'is running'; do
    i=$((i + 1))
    if [ "$i" -gt 50 ]; then
      echo "printers.sh: the CUPS scheduler did not start" >&2
      exit 1
    fi
    sleep 0.2
  done
fi

[ $# -gt 0 ] || set -- Receipt=9100 ReceiptImage=9101 Card=9102
for queue in "$@"; do
  name=${queue%%=*}
  port=${queue#*=}
  # "Raw queues are deprecated" is only a warning.
  lpadmin -p "$name" -E -v "socket://127.0.0.1:$port" -m raw 2>/dev/null
  echo "$name -> socket://127.0.0.1:$port"
done
