#!/usr/bin/env python3
"""Stand-in for the Global Payments UK pinpad, which connects in to the Device Manager's
GlobalPaymentsUKServiceHost (Drivers/GlobalPaymentsUK/, started by DriverGlobalPaymentsUKPinpad).

  python3 stubs/gpuk_terminal.py --host 192.0.2.2 --port 25300 [--decline-amount 5.00 ...] \
      [--cancel-amount 6.66 ...] [--signature-amount 7.00 ...] [--contactless-amount 3.00 ...] [--card-delay 0.3] \
      [--split-amount 2.22 ...]

The host listens on this machine's LAN address (it skips loopback), so --host is that address
(default: the address of the interface holding the default route); the connection stays on this
machine. Prints "CONNECTED" once connected (it retries until the host listens) and reconnects when
the host closes; what it receives and answers goes to standard error.

Frames both ways: a 2-byte big-endian length, then ISO-8859-1 text; one message per write, except
for a payment of a --split-amount: its progress message and the first 10 characters of its result
go in one write, the rest of the result in two more, the last holding its final 2 characters.
Requests (34 chars): EPOS(2) amount in pence(8) "1" mode(1: 0 present, 1 not present)
type(1: 0 sale, 1 refund) currency(3) private data(10) "A010B010". Private data:
  0000000000  payment: a <BROADCAST> progress message, then after --card-delay the result
              EPOS(2) status(1) amount(8) mode(1) response data(55) currency(3) private data;
              status 0 approved, 7 declined (--decline-amount), 6 cancelled (--cancel-amount).
  TICKET0000  the receipts of the last payment: <CREDIT_CARD_RECEIPT> with a MERCHANT and a
              CUSTOMER <RECEIPT> of <LF ID_NAME=...> lines (TID, MERCHANT ID, ISSUER NAME, PAN,
              EXPIRY DATE, DATA SOURCE, TRANSACTION TYPE, CVM RESULT, TRANSACTION NUMBER "TXN n",
              MESSAGE "AUTH CODE:x") and <LO> layout codes. --signature-amount gives CVM RESULT
              "SIGNATURE VERIFIED", --contactless-amount DATA SOURCE "CONTACTLESS".
  REV<txn no> reversal of that transaction: the result layout with "REV_DONE" in the response
              data; status 0 reversed, 7 when the number is unknown, not approved or already
              reversed.
  ZBAL/XBAL/BANKING/EOD  status 9 with "<command>OK" in the response data (ZBAL and EOD also
              close the session's totals).
  REPORT      a <CREDIT_CARD_RECEIPT> with a <RECEIPT STYPE="AUXILIARY"> listing the session.
"""
import argparse, socket, struct, sys, time
from decimal import Decimal
from xml.sax.saxutils import escape

p = argparse.ArgumentParser(description='Global Payments UK pinpad stand-in')
p.add_argument('--host', default='')
p.add_argument('--port', type=int, default=25300)
p.add_argument('--decline-amount', action='append', default=[])
p.add_argument('--cancel-amount', action='append', default=[])
p.add_argument('--signature-amount', action='append', default=[])
p.add_argument('--contactless-amount', action='append', default=[])
p.add_argument('--card-delay', type=float, default=0.3)
p.add_argument('--split-amount', action='append', default=[])
args = p.parse_args()

DECLINE, CANCEL = {Decimal(a) for a in args.decline_amount}, {Decimal(a) for a in args.cancel_amount}
SIGNATURE, CONTACTLESS = {Decimal(a) for a in args.signature_amount}, {Decimal(a) for a in args.contactless_amount}
SPLIT = {Decimal(a) for a in args.split_amount}
txns = []          # dicts: no, epos, amount, refund, cnp, status, reversed
session = []


def log(*a):
    print('gpuk:', *a, file=sys.stderr, flush=True)


def lan_address():
    s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    try:
        s.connect(('192.0.2.1', 9))  # no packet is sent; this only picks the outgoing interface
        return s.getsockname()[0]
    finally:
        s.close()


def frame(text):
    data = text.encode('iso-8859-1')
    return struct.pack('>H', len(data)) + data


def send(sock, text):
    sock.sendall(frame(text))
    log('>', text if len(text) < 120 else text[:117] + '...')
    time.sleep(0.1)  # one message per TCP segment


def recv_exact(sock, n):
    data = b''
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise ConnectionError('closed')
        data += chunk
    return data


def fixed(epos, status, amount_pence, mode, response, private):
    return '%s%d%08d%s%s826%s' % (epos, status, amount_pence, mode, response.ljust(55)[:55], private)


def receipt_lines(t, copy):
    ok = t['status'] == 0
    lines = [('HEADER', 'STAND-IN LEISURE', True), ('TID', 'TID:22160001', False),
             ('MERCHANT ID', '21234567', False), ('ISSUER NAME', 'VISA', False),
             ('PAN', '************%04d' % (119 + t['no']), False), ('EXPIRY DATE', '12/28', False),
             ('DATA SOURCE', 'CONTACTLESS' if t['amount'] in CONTACTLESS else ('KEYED' if t['cnp'] else 'ICC'), False),
             ('TRANSACTION TYPE', 'REFUND' if t['refund'] else 'SALE', True),
             ('AMOUNT', 'GBP %.2f' % t['amount'], True),
             ('CVM RESULT', 'SIGNATURE VERIFIED' if t['amount'] in SIGNATURE else 'PIN VERIFIED', False),
             ('TRANSACTION NUMBER', 'TXN %04d' % t['no'], False),
             ('MESSAGE', 'AUTH CODE:%06d' % (200000 + t['no']) if ok else 'DECLINED', False),
             ('COPY', copy + ' COPY', False)]
    out = ''.join('<LF ID_NAME="%s"%s>%s</LF>' % (n, ' B="YES"' if b else '', escape(v)) for n, v, b in lines)
    return '<LO>LS</LO>' + out + ('' if ok else '<LO>DECLINE</LO>') + '<LO>TF</LO>'


def handle(sock, text):
    epos, amount_pence, mode, kind, private = text[0:2], int(text[2:10] or 0), text[11:12], text[12:13], text[16:26]
    amount = Decimal(amount_pence) / 100
    if private == '0000000000':
        broadcast = '<?xml version="1.0"?><BROADCAST><CODE>01</CODE><DESCRIPTION>PRESENT CARD</DESCRIPTION></BROADCAST>'
        if amount not in SPLIT:
            send(sock, broadcast)
        time.sleep(args.card_delay)
        status = 7 if amount in DECLINE else 6 if amount in CANCEL else 0
        t = {'no': len(txns) + 1, 'epos': epos, 'amount': amount, 'refund': kind == '1', 'cnp': mode == '1',
             'status': status, 'reversed': False}
        txns.append(t)
        if status == 0:
            session.append(t)
        message = {0: 'AUTH CODE %06d' % (200000 + t['no']), 6: 'CANCELLED', 7: 'DECLINED'}[status]
        result = fixed(epos, status, amount_pence, mode, message, private)
        if amount in SPLIT:
            data, cut = frame(broadcast) + frame(result), len(frame(broadcast)) + 12
            for piece in (data[:cut], data[cut:-2], data[-2:]):
                sock.sendall(piece)
                time.sleep(0.1)
            log('> split:', broadcast, result)
        else:
            send(sock, result)
    elif private == 'TICKET0000':
        if not txns:
            send(sock, '<?xml version="1.0"?><CREDIT_CARD_RECEIPT></CREDIT_CARD_RECEIPT>')
            return
        t = txns[-1]
        send(sock, '<?xml version="1.0" encoding="ISO-8859-1"?><CREDIT_CARD_RECEIPT>'
                   '<RECEIPT STYPE="MERCHANT">%s</RECEIPT><RECEIPT STYPE="CUSTOMER">%s</RECEIPT>'
                   '</CREDIT_CARD_RECEIPT>' % (receipt_lines(t, 'MERCHANT'), receipt_lines(t, 'CUSTOMER')))
    elif private.startswith('REV'):
        number = private[3:].strip()
        t = next((x for x in txns if number.isdigit() and x['no'] == int(number)), None)
        ok = t is not None and t['status'] == 0 and not t['reversed']
        if ok:
            t['reversed'] = True
            if t in session:
                session.remove(t)
        send(sock, fixed(epos, 0 if ok else 7, int(t['amount'] * 100) if t else 0, mode,
                         'REV_DONE' if ok else 'REV_DONE NOT REVERSED', private))
    elif private.rstrip('0') in ('ZBAL', 'XBAL', 'BANKING', 'EOD'):
        command = private.rstrip('0')
        total = sum((-x['amount'] if x['refund'] else x['amount']) for x in session)
        if command in ('ZBAL', 'EOD'):
            session.clear()
        send(sock, fixed(epos, 9, int(abs(total) * 100), mode, command + 'OK', private))
    elif private.startswith('REPORT'):
        body = ''.join('<LF ID_NAME="LINE">TXN %04d %s GBP %.2f</LF>' % (x['no'], 'REFUND' if x['refund'] else 'SALE', x['amount'])
                       for x in session)
        total = sum((-x['amount'] if x['refund'] else x['amount']) for x in session)
        send(sock, '<?xml version="1.0"?><CREDIT_CARD_RECEIPT><RECEIPT STYPE="AUXILIARY">'
                   '<LF ID_NAME="TITLE" B="YES">SESSION REPORT</LF><LO>LS</LO>%s<LO>LS</LO>'
                   '<LF ID_NAME="TOTAL" B="YES">%d TXNS GBP %.2f</LF></RECEIPT></CREDIT_CARD_RECEIPT>' % (body, len(session), total))
    else:
        log('unknown request ignored')


host = args.host or lan_address()
while True:
    try:
        sock = socket.create_connection((host, args.port), timeout=2)
    except OSError:
        time.sleep(0.2)
        continue
    sock.settimeout(None)
    print('CONNECTED', flush=True)
    log('connected to', host, args.port)
    try:
        while True:
            length = struct.unpack('>H', recv_exact(sock, 2))[0]
            text = recv_exact(sock, length).decode('iso-8859-1')
            log('<', text)
            handle(sock, text)
    except (ConnectionError, OSError) as e:
        log('disconnected:', e)
        sock.close()
        time.sleep(0.2)
