#!/usr/bin/env bash
# Runs each test class in a test process of its own (under Mono, WinForms keeps one process-wide
# post target, so the classes that drive forms are kept apart), and the payment tests in the till's
# test network (stubs/till_lan.sh). Xvfb runs with -noreset: by default it resets when its last client
# leaves, and Mono's WinForms opens the display twice at start, so the second open could fail
# ("Could not open display") while the server reset. A class that gives no result within 300 s (a
# test process that hangs) is stopped with its whole process group, its last lines shown, and run
# once more. Each test process has a home of its own, so no state that Mono keeps per user from an
# earlier run comes in (its file dialog reopens the last folder it was in, and a folder since removed
# makes Open fail). Prints "N passed, N failed" at the end.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build tests || exit 1
passed=0; failed=0; status=0
for class in $(grep -ho "^public class [A-Za-z]*Tests\b" tests/*.cs | awk '{print $3}' | sort -u); do
  home=$(mktemp -d)
  run=(xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" dotnet test tests --no-build -e HOME="$home" --filter "FullyQualifiedName~.$class.")
  [ "$class" = PaymentTests ] && run=(sh stubs/till_lan.sh "${run[@]}")
  out=$(timeout -k 10 300 "${run[@]}" 2>&1); rc=$?
  if ! echo "$out" | grep -qE "Passed!|Failed!"; then
    echo "$class: no result (exit $rc), run again; its last lines:"; echo "$out" | tail -5
    out=$(timeout -k 10 300 "${run[@]}" 2>&1); rc=$?
  fi
  [ $rc -eq 0 ] || status=1
  echo "$out" | grep -E "Passed!|Failed!|^\s+Failed |Error Message" -A3
  line=$(echo "$out" | grep -E "Passed!|Failed!" | tail -1)
  p=$(echo "$line" | sed -n 's/.*Passed: *\([0-9]*\).*/\1/p'); f=$(echo "$line" | sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p')
  passed=$((passed + ${p:-0})); failed=$((failed + ${f:-0}))
  [ -n "$line" ] || { echo "$class: no result"; status=1; }
  rm -rf "$home"
done
echo "$passed passed, $failed failed"
exit $status
