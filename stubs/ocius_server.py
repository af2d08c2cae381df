#!/usr/bin/env python3
"""Stand-in for the Ocius (Commidea) integration server that the Device Manager's Ocius driver
(DriverOcius) talks to: one TCP connection per request on loopback.

  python3 stubs/ocius_server.py --port 25100 --user 1234 --pin 5678 [--logged-in] \
      [--decline-amount 5.00 ...] [--silent-amount 7.77 ...] [--no-ack-amount 4.44 ...] [--decline-reference REF ...] \
      [--card-delay 0.3] [--split-delay 0]

Prints "LISTENING <port>" once it listens (--port 0 picks a free port); what it receives and
answers goes to standard error.

Records are ASCII, comma-separated, ending in CRLF (the layouts DriverOcius writes and reads):
  L2,<user>,<pin>,<options>   login: one byte 0x06 back, then close. The user is logged in when
                              user and pin match --user/--pin (the driver does not read the answer).
  O,0                         logout: 0x06, close.
  T,...                       transaction (1-based fields: 3 "01" sale / "02" refund, 4 modifier
                              hex, 11 amount, 23 merchant reference, 24 account id, 27 register
                              code 0 none / 2 token). Answer: 0x06 at once, then after --card-delay
                              one result record: 1 result (0 approved, 5 declined, -85 not logged
                              in), 3 amount, 4 cashback, 5 gratuity, 6 masked PAN, 7 expiry, 8 issue,
                              9 start, 10 yyyyMMddHHmmss, 11 merchant no, 12 terminal id, 13 scheme,
                              14 floor limit, 15 EFT sequence, 16 auth code, 18 CVM, 19 capture
                              method, 27 account-on-file result (2 token generated, 3 not
                              generated), 28 token.
  anything else               a custom command: read and logged, nothing answered.
Results follow the request: no login -> -85; an amount given with --decline-amount -> 5; a
reference given with --decline-reference -> 5 (a token request gets result 3); an amount given
with --silent-amount gets the 0x06 and then nothing (the till cancels or times out); one given
with --no-ack-amount gets no 0x06 either. With --split-delay above 0 each result record is sent
in two writes, that many seconds apart (a reply in two TCP segments).
"""
import argparse, itertools, socket, socketserver, sys, threading, time
from datetime import datetime
from decimal import Decimal

p = argparse.ArgumentParser(description='Ocius integration server stand-in')
p.add_argument('--port', type=int, default=25100)
p.add_argument('--user', default='1234')
p.add_argument('--pin', default='5678')
p.add_argument('--logged-in', action='store_true')
p.add_argument('--decline-amount', action='append', default=[])
p.add_argument('--silent-amount', action='append', default=[])
p.add_argument('--no-ack-amount', action='append', default=[])
p.add_argument('--decline-reference', action='append', default=[])
p.add_argument('--card-delay', type=float, default=0.3)
p.add_argument('--split-delay', type=float, default=0.0)
args = p.parse_args()

DECLINE = {Decimal(a) for a in args.decline_amount}
SILENT = {Decimal(a) for a in args.silent_amount}
NO_ACK = {Decimal(a) for a in args.no_ack_amount}
state = {'user': args.user if args.logged_in else None}
lock = threading.Lock()
sequence = itertools.count(1)


def log(*a):
    print('ocius:', *a, file=sys.stderr, flush=True)


def field(fields, n):
    return fields[n - 1] if n <= len(fields) else ''


def result_record(fields):
    amount = Decimal(field(fields, 11) or '0')
    reference, register = field(fields, 23), field(fields, 27).strip() or '0'
    cnp = int(field(fields, 4) or '0', 16) & 0x1000
    if state['user'] is None:
        result = -85
    elif amount in DECLINE or reference in args.decline_reference:
        result = 5
    else:
        result = 0
    seq = next(sequence)
    out = [''] * 28
    out[0] = str(result)
    out[2], out[3], out[4] = '%.2f' % amount, '0.00', '0.00'
    out[5], out[6], out[7], out[8] = '476173******%04d' % (119 + seq), '1228', '', ''
    out[9] = datetime.now().strftime('%Y%m%d%H%M%S')
    out[10], out[11], out[12], out[13] = '21234567', '22160001', 'VISA', '0.00'
    out[14] = '%04d' % seq
    out[15] = '%06d' % (100000 + seq) if result == 0 else ''
    out[17] = 'NOT PERFORMED' if cnp else 'PIN VERIFIED'
    out[18] = 'KEYED' if cnp else 'ICC'
    if register == '2':
        out[26] = '2' if result == 0 else '3'
        out[27] = 'TOK%08d' % seq if result == 0 else ''
    return ','.join(out) + '\r\n'


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        data = b''
        while b'\r\n' not in data:
            chunk = self.request.recv(4096)
            if not chunk:
                break
            data += chunk
        line = data.split(b'\r\n')[0].decode('ascii', 'replace')
        fields = line.split(',')
        kind = fields[0]
        if kind == 'L2':
            ok = field(fields, 2) == args.user and field(fields, 3) == args.pin
            with lock:
                state['user'] = field(fields, 2) if ok else state['user']
            log('login', field(fields, 2), 'accepted' if ok else 'refused')
            self.request.sendall(b'\x06')
        elif kind == 'O':
            with lock:
                state['user'] = None
            log('logout')
            self.request.sendall(b'\x06')
        elif kind == 'T':
            log('transaction <', line)
            amount = Decimal(field(fields, 11) or '0')
            if amount not in NO_ACK:
                self.request.sendall(b'\x06')
            if amount in SILENT or amount in NO_ACK:
                log('silent: waiting for the till to hang up')
                while self.request.recv(4096):
                    pass
                log('till hung up')
                return
            time.sleep(args.card_delay)
            record = result_record(fields)
            log('result >', record.strip())
            data = record.encode('ascii')
            if args.split_delay > 0:
                self.request.sendall(data[:len(data) // 2])
                time.sleep(args.split_delay)
                data = data[len(data) // 2:]
            self.request.sendall(data)
        else:
            while True:
                chunk = self.request.recv(4096)
                if not chunk:
                    break
                data += chunk
            log('command <', data.decode('ascii', 'replace'))


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


server = Server(('127.0.0.1', args.port), Handler)
print('LISTENING %d' % server.server_address[1], flush=True)
server.serve_forever()
