#!/usr/bin/env python3
"""Stand-in for the Paxton Net2 server that the Net2 OEM client library talks to.

The Device Manager's client stand-in (stubs/Paxton.cs, Paxton.Net2.OemClientLibrary.OemClient)
connects to it over TCP; the line protocol is described at the top of that file. Start it with

  python3 stubs/paxton_server.py [--port 8025] --operator 1:Admin:secret [--operator ID:NAME:PASSWORD ...]
                                 --door 1:1001 [--door NAME:ADDRESS ...]

It listens on 127.0.0.1 (default port 8025; --port 0 picks a free port) and prints
"LISTENING <port>" on stdout before anything else. --operator ID:NAME:PASSWORD adds an operator
(the password is everything after the second colon). --door NAME:ADDRESS adds a door called NAME
whose ACU has the address ADDRESS (the name is everything before the last colon); the Device
Manager uses only doors whose name is a number, that number being its gate id.

Answers come from that state: OPERATORS lists every operator (no login needed); AUTH checks the
operator's password and logs the connection in; DOORS, MONITOR and OPEN need a logged-in connection,
and MONITOR and OPEN only accept addresses of known doors. Each door opening is printed on stdout as
"OPENED <address> <time>".

Swipes are made from standard input, one command a line:

  SWIPE <address> <cardnumber> [<eventtype>]

pushes an EVENT (event type 23, access denied - invalid card, unless another type is given) for
that ACU address to every connection that has asked to MONITOR that address; connections not
monitoring it get nothing, as an unmonitored ACU reports to nobody. It prints
"SWIPED <address> <cardnumber> <eventtype> TO <n>" with the number of connections it was sent to.
Other diagnostics go to stderr. The end of standard input does not stop the server; Ctrl-C or
SIGTERM does.
"""
import argparse, datetime, itertools, sys, threading
from urllib.parse import quote, unquote
from standin_server import log, say, serve_forever

ACCESS_DENIED_INVALID_CARD = 23
EVENT_TYPE_DESCRIPTIONS = {ACCESS_DENIED_INVALID_CARD: 'Access denied - invalid card'}


def operator_arg(text):
    parts = text.split(':', 2)
    if len(parts) != 3 or not parts[0].lstrip('-').isdigit() or not parts[1]:
        raise argparse.ArgumentTypeError('expected ID:NAME:PASSWORD, got %r' % text)
    return int(parts[0]), parts[1], parts[2]


def door_arg(text):
    name, sep, address = text.rpartition(':')
    if not sep or not name or not address.lstrip('-').isdigit():
        raise argparse.ArgumentTypeError('expected NAME:ADDRESS, got %r' % text)
    return name, int(address)


p = argparse.ArgumentParser(description='Stand-in for the Paxton Net2 server (see the module docstring).')
p.add_argument('--port', type=int, default=8025)
p.add_argument('--operator', type=operator_arg, action='append', default=[], metavar='ID:NAME:PASSWORD')
p.add_argument('--door', type=door_arg, action='append', default=[], metavar='NAME:ADDRESS')
args = p.parse_args()

OPERATORS = {}                      # id -> (name, password)
for op_id, op_name, op_password in args.operator:
    OPERATORS[op_id] = (op_name, op_password)
DOORS = list(args.door)             # [(name, address)] in the order given
ADDRESSES = {address: name for name, address in reversed(DOORS)}  # first door wins on a shared address

clients_lock = threading.Lock()
clients = set()
event_ids = itertools.count(1)


def enc(text):
    return quote(str(text), safe='')


class Client:
    def __init__(self, sock, peer):
        self.sock = sock
        self.peer = peer
        self.write_lock = threading.Lock()
        self.operator = None        # id once AUTH succeeded
        self.monitored = set()      # ACU addresses

    def send(self, line):
        try:
            with self.write_lock:
                self.sock.sendall((line + '\n').encode('utf-8'))
            return True
        except OSError:
            return False

    def answer(self, line):
        parts = line.split()
        if not parts:
            return 'ERR ' + enc('Empty request')
        cmd, rest = parts[0].upper(), parts[1:]

        if cmd == 'OPERATORS':
            return ' '.join(['OK'] + ['%d:%s' % (i, enc(n)) for i, (n, _) in sorted(OPERATORS.items())])

        if cmd == 'AUTH':
            if len(rest) < 1 or not rest[0].lstrip('-').isdigit():
                return 'ERR ' + enc('Usage: AUTH <id> <password>')
            op_id = int(rest[0])
            password = unquote(rest[1]) if len(rest) > 1 else ''
            op = OPERATORS.get(op_id)
            if op is None or op[1] != password:
                log('%s: AUTH %d refused' % (self.peer, op_id))
                return 'ERR ' + enc('Authentication failed')
            self.operator = op_id
            log('%s: AUTH %d (%s) accepted' % (self.peer, op_id, op[0]))
            return 'OK ' + enc(op[0])

        if cmd not in ('DOORS', 'MONITOR', 'OPEN'):
            return 'ERR ' + enc('Unknown request ' + parts[0])
        if self.operator is None:
            return 'ERR ' + enc('Not authenticated')

        if cmd == 'DOORS':
            return ' '.join(['OK'] + ['%d:%s' % (a, enc(n)) for n, a in DOORS])

        want = 2 if cmd == 'OPEN' else 1
        if len(rest) < want or not all(x.lstrip('-').isdigit() for x in rest[:want]):
            return 'ERR ' + enc('Usage: MONITOR <address> | OPEN <address> <time>')
        address = int(rest[0])
        if address not in ADDRESSES:
            return 'ERR ' + enc('Unknown ACU address %d' % address)
        if cmd == 'MONITOR':
            self.monitored.add(address)
            log('%s: MONITOR %d' % (self.peer, address))
            return 'OK'
        say('OPENED %d %d' % (address, int(rest[1])))
        return 'OK'

    def serve(self):
        buf = b''
        try:
            while True:
                data = self.sock.recv(4096)
                if not data:
                    break
                buf += data
                while b'\n' in buf:
                    raw, buf = buf.split(b'\n', 1)
                    line = raw.decode('utf-8', 'replace').rstrip('\r')
                    if not self.send(self.answer(line)):
                        return
        except OSError:
            pass
        finally:
            with clients_lock:
                clients.discard(self)
            try:
                self.sock.close()
            except OSError:
                pass
            log('%s: disconnected' % (self.peer,))


def swipe(address, card, event_type):
    now = datetime.datetime.now().replace(microsecond=0)
    fields = [
        ('EventId', next(event_ids)),
        ('EventType', event_type),
        ('EventTypeDescription', EVENT_TYPE_DESCRIPTIONS.get(event_type, 'Event %d' % event_type)),
        ('EventTypeEnumerated', 'AccessDeniedInvalidCard' if event_type == ACCESS_DENIED_INVALID_CARD else str(event_type)),
        ('EventDescription', EVENT_TYPE_DESCRIPTIONS.get(event_type, 'Event %d' % event_type)),
        ('EventSubType', 0),
        ('EventSubTypeEnumerated', ''),
        ('EventSubDescription', ''),
        ('EventDate', now.strftime('%Y-%m-%d')),
        ('EventTime', now.strftime('%H:%M:%S')),
        ('EventDateTime', now.isoformat()),
        ('Address', address),
        ('SubAddress', 0),
        ('DeviceName', ADDRESSES.get(address, '')),
        ('CardNumber', card),
        ('UserId', 0),
        ('Username', ''),
        ('AcuStatus', 0),
        ('InputId', 0),
        ('OutputId', 0),
        ('IoBoardId', 0),
        ('LinkedEvent', 0),
        ('OnLineInd', 'true'),
        ('Details', 'Card %d' % card),
    ]
    line = 'EVENT ' + ' '.join('%s=%s' % (k, enc(v)) for k, v in fields)
    with clients_lock:
        targets = [c for c in clients if address in c.monitored]
    sent = sum(1 for c in targets if c.send(line))
    say('SWIPED %d %d %d TO %d' % (address, card, event_type, sent))


def read_stdin():
    for raw in sys.stdin:
        parts = raw.split()
        if not parts:
            continue
        if parts[0].upper() == 'SWIPE' and len(parts) in (3, 4) and all(x.lstrip('-').isdigit() for x in parts[1:]):
            swipe(int(parts[1]), int(parts[2]), int(parts[3]) if len(parts) == 4 else ACCESS_DENIED_INVALID_CARD)
        else:
            log('? expected: SWIPE <address> <cardnumber> [<eventtype>]')


def accept(sock, peer):
    client = Client(sock, peer)
    with clients_lock:
        clients.add(client)
    log('%s: connected' % (client.peer,))
    threading.Thread(target=client.serve, daemon=True).start()


def main():
    serve_forever(args.port, read_stdin, accept)


if __name__ == '__main__':
    main()
