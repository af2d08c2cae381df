#!/usr/bin/env python3
"""Stand-in for the Ievo fingerprint reader (two scanners and the enrolled fingers it matches against),
which the Device Manager's DriverIevoFingerPrintReader reaches over TCP at its IpAddress/IpPort. Start it with

  python3 stubs/ievo_reader.py [--port 0] [--enrol FINGER:ID ...]

It listens on 127.0.0.1 (--port 0, the default, picks a free port) and prints "LISTENING <port>" on stdout
before anything else. --enrol FINGER:ID enrols a finger (any name standing for a fingerprint, e.g.
ann-left-thumb) under the id the reader reports for it (the member's barcode).

Fingers are placed from standard input, one command a line:

  PLACE <scanner> <finger>   a finger on scanner 1 or 2: the reader matches it against the enrolled
                             fingers and sends "MATCH <scanner> <id>" (enrolled) or "NOMATCH <scanner>"
                             (not enrolled) to every connection, and prints "SENT <that line> TO <n>"
  ENROL <finger> <id>        enrols a finger (replacing its id if it was enrolled); prints "ENROLLED <finger> <id>"

Lines sent end with "\\r\\n". Other diagnostics go to stderr. The end of standard input does not stop the
reader; Ctrl-C or SIGTERM does.
"""
import argparse, sys, threading
from standin_server import log, say, serve_forever


def enrol_arg(text):
    finger, sep, ident = text.partition(':')
    if not sep or not finger or not ident or ' ' in text:
        raise argparse.ArgumentTypeError('expected FINGER:ID, got %r' % text)
    return finger, ident


p = argparse.ArgumentParser(description='Stand-in for the Ievo fingerprint reader (see the module docstring).')
p.add_argument('--port', type=int, default=0)
p.add_argument('--enrol', type=enrol_arg, action='append', default=[], metavar='FINGER:ID')
args = p.parse_args()

enrolled = dict(args.enrol)     # finger -> id
clients = set()


def place(scanner, finger):
    ident = enrolled.get(finger)
    line = 'MATCH %s %s' % (scanner, ident) if ident else 'NOMATCH %s' % scanner
    sent = 0
    for sock in list(clients):
        try:
            sock.sendall((line + '\r\n').encode('ascii'))
            sent += 1
        except OSError:
            clients.discard(sock)
    say('SENT %s TO %d' % (line, sent))


def watch(sock, peer):
    # The reader only talks; this notices when the Device Manager goes away.
    try:
        while sock.recv(4096):
            pass
    except OSError:
        pass
    clients.discard(sock)
    sock.close()
    log('%s: disconnected' % (peer,))


def read_stdin():
    for raw in sys.stdin:
        parts = raw.split()
        if not parts:
            continue
        word = parts[0].upper()
        if word == 'PLACE' and len(parts) == 3 and parts[1] in ('1', '2'):
            place(parts[1], parts[2])
        elif word == 'ENROL' and len(parts) == 3:
            enrolled[parts[1]] = parts[2]
            say('ENROLLED %s %s' % (parts[1], parts[2]))
        else:
            log('? expected: PLACE <1|2> <finger> | ENROL <finger> <id>')


def accept(sock, peer):
    clients.add(sock)
    log('%s: connected' % peer)
    threading.Thread(target=watch, args=(sock, peer), daemon=True).start()


def main():
    serve_forever(args.port, read_stdin, accept)


if __name__ == '__main__':
    main()
