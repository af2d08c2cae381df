#!/usr/bin/env python3
"""Stand-in for a serial (RS-232) till device: a barcode reader, a Nortech gate controller, a gate
kicker, a serial till drawer.

It makes a pty pair and links the program's end at a serial port path that Mono's
SerialPort.GetPortNames() lists (/dev/ttyS90 .. /dev/ttyS99, the first free one, or --path), so a
device configured with that PortName opens it as its COM port. It then plays the device:

  - each line on its input is written to the port as one write, with backslash escapes
    (\\r \\n \\t \\\\ \\xNN): "M100\\r" is a scan on a barcode reader, "R1:M100\\r" a scan at gate 1 on a
    Nortech controller, "*" a Nortech heartbeat;
  - each read of what the program writes is printed as "RECV <hex> <text>": "G3:02\\r" (Nortech gate
    open), "o" (gate kicker), "g3\\r\\n" (gate kicker multi), the drawer's pop code.
  --heartbeat N writes "*" every N seconds, as a Nortech controller does.

Mono cannot open a pty as a serial port without stubs/serial_pty_shim.c (see its header): this
compiles it with gcc when needed and prints its path.

  python3 stubs/serial_device.py [--path /dev/ttyS95] [--heartbeat 5]
      prints "PORT <path>" and "SHIM <shim.so>"; start the program with LD_PRELOAD=<shim.so>
  python3 stubs/serial_device.py --shim       only prints the shim's path

Ends on end of input (or Ctrl-C) and removes the link.
"""
import argparse, hashlib, os, pty, select, subprocess, sys, tempfile, time, tty

HERE = os.path.dirname(os.path.abspath(__file__))


def shim_path():
    source = os.path.join(HERE, 'serial_pty_shim.c')
    with open(source, 'rb') as f:
        digest = hashlib.sha1(f.read()).hexdigest()[:12]
    folder = os.path.join(tempfile.gettempdir(), 'torrador-serial-shim')
    os.makedirs(folder, exist_ok=True)
    path = os.path.join(folder, 'serial_pty_shim-' + digest + '.so')
    if not os.path.exists(path):
        building = path + '.' + str(os.getpid())
        subprocess.run(['gcc', '-shared', '-fPIC', '-O2', '-o', building, source, '-ldl'], check=True)
        os.replace(building, path)
    return path


def link_port(slave, wanted):
    for path in [wanted] if wanted else ['/dev/ttyS%d' % n for n in range(90, 100)]:
        try:
            os.symlink(slave, path)
            return path
        except FileExistsError:
            # A link left by a stand-in that was killed points nowhere (or at a pty now in use).
            if os.path.islink(path) and not os.path.exists(path):
                os.unlink(path)
                try:
                    os.symlink(slave, path)
                    return path
                except FileExistsError:
                    pass
    sys.exit('serial_device: no free port path among ' + (wanted or '/dev/ttyS90-99'))


def unescape(line):
    return line.encode('latin-1', 'backslashreplace').decode('unicode_escape').encode('latin-1')


def main():
    p = argparse.ArgumentParser(description='Serial device stand-in on a pty')
    p.add_argument('--path', help='port path to link (default: first free /dev/ttyS90..99)')
    p.add_argument('--heartbeat', type=float, default=0, help='write "*" every N seconds')
    p.add_argument('--shim', action='store_true', help='only build the shim and print its path')
    args = p.parse_args()

    shim = shim_path()
    if args.shim:
        print(shim, flush=True)
        return

    master, slave = pty.openpty()
    tty.setraw(slave)
    # The slave stays open here too, so the program may open and close the port as it likes.
    path = link_port(os.ttyname(slave), args.path)
    try:
        print('PORT ' + path, flush=True)
        print('SHIM ' + shim, flush=True)
        next_beat = time.monotonic() + args.heartbeat
        stdin = sys.stdin.fileno()
        pending = b''
        while True:
            timeout = max(0, next_beat - time.monotonic()) if args.heartbeat else None
            ready, _, _ = select.select([master, stdin], [], [], timeout)
            if master in ready:
                data = os.read(master, 4096)
                print('RECV %s %r' % (data.hex(), data.decode('latin-1')), flush=True)
            if stdin in ready:
                chunk = os.read(stdin, 4096)
                if not chunk:
                    break
                *lines, pending = (pending + chunk).split(b'\n')
                for line in lines:
                    data = unescape(line.decode('latin-1'))
                    if data:
                        os.write(master, data)
            if args.heartbeat and time.monotonic() >= next_beat:
                os.write(master, b'*')
                next_beat = time.monotonic() + args.heartbeat
    except KeyboardInterrupt:
        pass
    finally:
        if os.path.islink(path) and os.readlink(path) == os.ttyname(slave):
            os.unlink(path)


if __name__ == '__main__':
    main()
