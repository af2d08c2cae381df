#!/usr/bin/env python3
"""Stand-in for the Chase payment terminal that the Device Manager's Chase driver (006
DriverChasePinpad / ChasePinpadClientIP) keeps one TCP connection open to, on loopback.

  python3 stubs/chase_terminal.py --port 25200 [--decline-amount 5.00 ...] [--cancel-amount 6.66 ...] \
      [--silent-amount 4.44 ...] [--heartbeat 5] [--heartbeat-first] [--card-delay 0.3]

Prints "LISTENING <port>" once it listens (--port 0 picks a free port); what it receives and
answers goes to standard error.

Wire (raw bytes, no framing other than the field separator FS = 0x1C; a request is what arrives
in one burst): request <txn code> FS "001"<amount in minor units> FS "010"<reference>, where the
txn code is "00" sale or "03" refund. Reply, one write: <txn code> FS "001"<amount> FS
"010"<reference> FS "100"<result> FS "101"<auth code> FS "102"<message> FS "103"<masked PAN>
FS "104"<card scheme> FS "105"<terminal id>; result "00" approved, "05" declined, "99" cancelled
on the terminal. The terminal sends a heartbeat byte 0x11 every --heartbeat seconds while idle.
Results follow the request: an amount given with --decline-amount is declined, one given with
--cancel-amount is cancelled by the cardholder, anything else is approved; an unknown txn code
or a missing amount is answered with result "30" (format error). An amount given with
--silent-amount is not answered at all (no reply, no heartbeat until the next request). With
--heartbeat-first each reply goes out in the same write as a heartbeat byte just before it.
"""
import argparse, itertools, socket, socketserver, sys, threading, time
from decimal import Decimal

p = argparse.ArgumentParser(description='Chase terminal stand-in')
p.add_argument('--port', type=int, default=25200)
p.add_argument('--decline-amount', action='append', default=[])
p.add_argument('--cancel-amount', action='append', default=[])
p.add_argument('--silent-amount', action='append', default=[])
p.add_argument('--heartbeat', type=float, default=5.0)
p.add_argument('--heartbeat-first', action='store_true')
p.add_argument('--card-delay', type=float, default=0.3)
args = p.parse_args()

FS = b'\x1c'
DECLINE = {Decimal(a) for a in args.decline_amount}
CANCEL = {Decimal(a) for a in args.cancel_amount}
SILENT = {Decimal(a) for a in args.silent_amount}
sequence = itertools.count(1)


def log(*a):
    print('chase:', *a, file=sys.stderr, flush=True)


def silent(request):
    tags = {x[:3]: x[3:] for x in request.split(FS)[1:] if len(x) >= 3}
    amount_text = tags.get(b'001', b'').decode('ascii', 'replace')
    return amount_text.isdigit() and Decimal(amount_text) / 100 in SILENT


def answer(request):
    parts = request.split(FS)
    code = parts[0].decode('ascii', 'replace')
    tags = {x[:3].decode('ascii', 'replace'): x[3:].decode('ascii', 'replace') for x in parts[1:] if len(x) >= 3}
    amount_text, reference = tags.get('001', ''), tags.get('010', '')
    seq = next(sequence)
    if code not in ('00', '03') or not amount_text.isdigit():
        result, message = '30', 'FORMAT ERROR'
    else:
        amount = Decimal(amount_text) / 100
        if amount in DECLINE:
            result, message = '05', 'DECLINED'
        elif amount in CANCEL:
            result, message = '99', 'CANCELLED BY CARDHOLDER'
        else:
            result, message = '00', 'APPROVED' if code == '00' else 'REFUND APPROVED'
    fields = [code, '001' + amount_text, '010' + reference, '100' + result,
              '101' + ('%06d' % (300000 + seq) if result == '00' else ''), '102' + message,
              '103' + '450644******%04d' % (1000 + seq), '104' + 'VISA', '105' + 'CH000001']
    return FS.join(f.encode('ascii') for f in fields)


class Handler(socketserver.BaseRequestHandler):
    def handle(self):
        log('till connected')
        sock = self.request
        quiet = False
        while True:
            sock.settimeout(args.heartbeat)
            try:
                data = sock.recv(4096)
            except socket.timeout:
                if not quiet:
                    sock.sendall(b'\x11')
                continue
            if not data:
                log('till disconnected')
                return
            sock.settimeout(0.1)
            try:
                while True:
                    more = sock.recv(4096)
                    if not more:
                        break
                    data += more
            except socket.timeout:
                pass
            log('request <', data.replace(FS, b'|').decode('ascii', 'replace'))
            quiet = silent(data)
            if quiet:
                log('silent: no reply, no heartbeat')
                continue
            time.sleep(args.card_delay)
            reply = answer(data)
            log('reply >', reply.replace(FS, b'|').decode('ascii', 'replace'))
            sock.sendall((b'\x11' if args.heartbeat_first else b'') + reply)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


server = Server(('127.0.0.1', args.port), Handler)
print('LISTENING %d' % server.server_address[1], flush=True)
server.serve_forever()
