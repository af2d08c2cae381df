#!/usr/bin/env python3
"""Stand-in for the till's keyboard, a keyboard-wedge barcode scanner plugged in beside it, and the
window that has the keyboard focus: the far end of stubs/User32.cs, the program's stand-in for the
Windows low-level keyboard hook and SendInput.

It listens on loopback; the program connects when a driver sets a keyboard hook (start the program
with TORRADOR_KEYBOARD_PEER=127.0.0.1:<port>). Lines on its input type text, as key events with US
layout virtual-key and scan codes (Shift held for capitals and shifted symbols), one event at a time:

  SCAN <text>   at a scanner's speed (--scan-gap ms between key events, default 4)
  TYPE <text>   at a person's speed (--type-gap ms, default 150)

with backslash escapes in <text> (\\r is the Enter key, also \\n \\t \\\\); e.g. "SCAN M100\\r".
Every key event that reaches the focused window (those the program's hook lets through, and the ones
it sends on itself) comes back as "PASS ..."; it prints "TYPED <character>" for each key press that
types a character, as the window would show it.

  python3 stubs/keyboard_peer.py --port 5091      prints "LISTENING <port>" (--port 0: a free port)
"""
import argparse, socket, sys, threading, time

p = argparse.ArgumentParser()
p.add_argument('--port', type=int, default=5091)
p.add_argument('--scan-gap', type=float, default=4)
p.add_argument('--type-gap', type=float, default=150)
args = p.parse_args()

LSHIFT = (0xA0, 0x2A)
# character -> (virtual-key code, scan code, shift), US layout
KEYS = {'\r': (0x0D, 0x1C, False), '\n': (0x0D, 0x1C, False), '\t': (0x09, 0x0F, False), ' ': (0x20, 0x39, False)}
for i, c in enumerate('1234567890'):
    KEYS[c] = (ord(c), 0x02 + i, False)
    KEYS['!@#$%^&*()'[i]] = (ord(c), 0x02 + i, True)
for row, first in (('QWERTYUIOP', 0x10), ('ASDFGHJKL', 0x1E), ('ZXCVBNM', 0x2C)):
    for i, c in enumerate(row):
        KEYS[c.lower()] = (ord(c), first + i, False)
        KEYS[c] = (ord(c), first + i, True)
for plain, shifted, vk, scan in (('-', '_', 0xBD, 0x0C), ('=', '+', 0xBB, 0x0D), ('[', '{', 0xDB, 0x1A),
                                 (']', '}', 0xDD, 0x1B), (';', ':', 0xBA, 0x27), ("'", '"', 0xDE, 0x28),
                                 ('`', '~', 0xC0, 0x29), ('\\', '|', 0xDC, 0x2B), (',', '<', 0xBC, 0x33),
                                 ('.', '>', 0xBE, 0x34), ('/', '?', 0xBF, 0x35)):
    KEYS[plain] = (vk, scan, False)
    KEYS[shifted] = (vk, scan, True)
# what the window makes of a key press: scan code -> (plain, shifted)
CHARS = {}
for c, (vk, scan, shift) in KEYS.items():
    if c != '\n':
        CHARS.setdefault(scan, ['', ''])[1 if shift else 0] = c

listener = socket.create_server(('127.0.0.1', args.port))
print('LISTENING %d' % listener.getsockname()[1], flush=True)
conn = None
connected = threading.Event()
send_lock = threading.Lock()


def send(line):
    with send_lock:
        conn.sendall((line + '\n').encode())


def window():
    """The focused window: reads what reaches it and shows each character typed."""
    shift = False
    for line in conn.makefile('r'):
        parts = line.split()
        if len(parts) < 4 or parts[0] != 'PASS':
            continue
        vk, scan, down = int(parts[1]), int(parts[2]), parts[3] == 'down'
        if 'unicode' in parts[4:]:
            if down:
                print('TYPED %r' % chr(scan), flush=True)
        elif scan in (0x2A, 0x36):
            shift = down
        elif down and scan in CHARS:
            print('TYPED %r' % CHARS[scan][1 if shift else 0], flush=True)
    print('DISCONNECTED', flush=True)


def accept():
    global conn
    while True:
        c, _ = listener.accept()
        conn = c
        connected.set()
        print('CONNECTED', flush=True)
        window()


threading.Thread(target=accept, daemon=True).start()

for line in sys.stdin:
    command, _, text = line.rstrip('\n').partition(' ')
    if command not in ('SCAN', 'TYPE'):
        print('? SCAN <text> or TYPE <text>', flush=True)
        continue
    if not connected.wait(10):
        print('NOT CONNECTED', flush=True)
        continue
    gap = (args.scan_gap if command == 'SCAN' else args.type_gap) / 1000.0
    text = text.encode('latin-1', 'backslashreplace').decode('unicode_escape')
    events = []
    for c in text:
        if c not in KEYS:
            print('? no key types %r' % c, flush=True)
            continue
        vk, scan, shift = KEYS[c]
        if shift:
            events.append((LSHIFT[0], LSHIFT[1], 'down'))
        events += [(vk, scan, 'down'), (vk, scan, 'up')]
        if shift:
            events.append((LSHIFT[0], LSHIFT[1], 'up'))
    for vk, scan, state in events:
        send('KEY %d %d %s' % (vk, scan, state))
        time.sleep(gap)
