#!/usr/bin/env python3
r"""Stand-in for the Ocius/PAYware integration server (the payment server the Device Manager's
OciusPayware driver talks to, through 006's OciusPaywareCommunicator).

It listens on loopback on two ports, as the real server does: the transaction port (one connection
per request: login, logout, sale/refund/registration, report, offline submission) and the status
port (kept open while a DM form is up; the server pushes terminal statuses on it and receives prompt
answers). It answers from what it receives and the state it keeps: who is logged in, the
transactions of the session, the tokens it issued, the last receipt, the stored offline count.

  python3 stubs/ocius_payware_server.py --txn-port 25000 --status-port 25001 --user 1234 --password 5678 \
      [--logged-in] [--other-user NAME --manager-pin 9999] [--decline-amount 5.00 ...] \
      [--signature-amount X ...] [--referral-amount X ...] [--no-card-amount X ...] \
      [--card-delay 0.3] [--card-timeout 30] [--cashback-prompt] [--receipt-prompt] [--offline-txns N]

Prints "LISTENING <txn port> <status port>" once both listeners are up (a port of 0 picks a free
one). Progress goes to standard error.

Wire format: the project's own, documented at the top of
Drivers/OciusPaywareCommunicator.cs. In short: CRLF text records,
comma-separated; inside a field \, is a comma, \\ a backslash, \n / \r a line feed / CR.
Requests L2,user,pw,opts / O,0 / the DriverOcius T record (3 type 01|02,
4 modifier hex, 11 amount, 23 reference, 24 account id, 27 registration 0|2) / REP,n / OLS, /
CONT,action,param. Status records S,code,description,screen,parameters. Replies: 28 fields,
1 result, 2 terminate loop (0 = more follow), 6 PAN, 7 expiry, 12 TID, 13 scheme, 15 txn id,
16 auth code, 18 CVM, 19 capture, 20 message, 21-23 AVS/CSC, 24 report text
or OLS count, 27 registration result, 28 token.

Behaviour:
  * login: --user/--password must match (else result 7 and status LoginRequired); the same user
    again gives -84 (already logged in); with another user's session on the PED (--other-user) the
    status UnexpectedLogin (63) asks for the manager PIN (CONT 15,pin; CONT 16 cancels).
  * sale/refund: statuses 32, 3 "insert card" (10 "key in" for cardholder-not-present), 5, 12,
    14 "processing"; approved (result 0) unless the amount is a --decline-amount (result 5).
    Cardholder-not-present sends an interim reply (terminate loop 0, AVS/CSC) and prompts
    ConfirmAuthCode (20; CONT 6 confirms, 7 rejects). --signature-amount prompts 18 (CONT 2/3),
    --referral-amount prompts 24 (CONT 4,code / 5). --no-card-amount never sees a card: -135 after
    --card-timeout. CONT 8 cancels any wait: result -99.
  * registration (field 27 = 2): returns a new token (field 28), usable later as account id.
  * REP,n: text reports built from the session (1 Z resets it, 2 X, 3 transactions, 5 Q,
    10 last report, 11 offline store, 101/102 last customer/merchant receipt, 103 system info,
    201-204 store/session/settlement); unknown n or nothing to reprint gives -81.
  * OLS,: submits and clears the --offline-txns store; field 24 = number submitted.
"""
import argparse, hashlib, itertools, queue, socket, socketserver, sys, threading, time, uuid
from datetime import datetime
from decimal import Decimal, InvalidOperation

p = argparse.ArgumentParser(description='Ocius PAYware integration server stand-in')
p.add_argument('--txn-port', type=int, default=25000)
p.add_argument('--status-port', type=int, default=25001)
p.add_argument('--user', default='1234')
p.add_argument('--password', default='5678')
p.add_argument('--logged-in', action='store_true', help='start with --user logged in')
p.add_argument('--other-user', default='', help="start with this user's session on the PED")
p.add_argument('--manager-pin', default='9999')
p.add_argument('--decline-amount', action='append', default=[])
p.add_argument('--signature-amount', action='append', default=[])
p.add_argument('--referral-amount', action='append', default=[])
p.add_argument('--no-card-amount', action='append', default=[])
p.add_argument('--card-delay', type=float, default=0.3, help='seconds until the card is presented')
p.add_argument('--card-timeout', type=float, default=30.0)
p.add_argument('--prompt-timeout', type=float, default=120.0)
p.add_argument('--step-delay', type=float, default=0.05, help='seconds between status pushes')
p.add_argument('--cashback-prompt', action='store_true')
p.add_argument('--receipt-prompt', action='store_true')
p.add_argument('--offline-txns', type=int, default=0)
p.add_argument('--tid', default='22160001')
p.add_argument('--merchant', default='21234567')
args = p.parse_args()


def amounts(values):
    out = set()
    for v in values:
        try:
            out.add(Decimal(v))
        except InvalidOperation:
            sys.exit('bad amount: %s' % v)
    return out


DECLINE, SIGNATURE, REFERRAL, NO_CARD = (amounts(args.decline_amount), amounts(args.signature_amount),
                                         amounts(args.referral_amount), amounts(args.no_card_amount))

# Status codes (StatusCodes.cs) and continue actions (OciusContinueActionIDs in OciusPaywareTypes.cs).
AWAITING_CARD, CARD_INSERTED, KEY_IN, CASHBACK, PIN_ENTRY, AUTHORISING = 3, 5, 10, 11, 12, 14
PRINTING_MERCHANT, SIGNATURE_REQ, CONFIRM_AUTH, FINAL_RESULT, VOICE_REFERRAL, REMOVE_CARD = 17, 18, 20, 23, 24, 25
STARTING, REQUESTING_REPORT, LOGIN_REQUIRED, READY, TXN_CANCELLED = 32, 34, 45, 46, 49
PRINTING_CUSTOMER, UNEXPECTED_LOGIN, INVALID_AMOUNT, CANCELLING, RECEIPT_REQ = 53, 63, 145, 194, 256
A_CONFIRM_SIG, A_REJECT_SIG, A_REFERRAL_OK, A_REFERRAL_NO, A_CONFIRM_AUTH, A_REJECT_AUTH = 2, 3, 4, 5, 6, 7
A_CANCEL, A_NO_CASHBACK, A_ACCEPT_RECEIPT, A_REJECT_RECEIPT, A_RECONNECT = 8, 9, 10, 11, 14
A_REPLACE_ACCOUNT, A_CANCEL_REPLACE = 15, 16

CARDS = [('VISA', '476173******0119', '1228'), ('MASTERCARD', '541333******4111', '0627'),
         ('MAESTRO', '675938******0002', '0329'), ('AMEX', '374245*****1006', '1126')]


def log(*a):
    print(datetime.now().strftime('%H:%M:%S.%f')[:-3], *a, file=sys.stderr, flush=True)


def escape(v):
    return str(v).replace('\\', '\\\\').replace(',', '\\,').replace('\n', '\\n').replace('\r', '\\r')


def join(fields):
    return (','.join(escape(f) for f in fields) + '\r\n').encode('utf-8')


def split(line):
    fields, cur, i = [], [], 0
    while i < len(line):
        c = line[i]
        if c == '\\' and i + 1 < len(line):
            i += 1
            n = line[i]
            cur.append('\n' if n == 'n' else '\r' if n == 'r' else n)
        elif c == ',':
            fields.append(''.join(cur))
            cur = []
        else:
            cur.append(c)
        i += 1
    fields.append(''.join(cur))
    return fields


def field(fields, n):
    return fields[n - 1] if 1 <= n <= len(fields) else ''


REPLY_FIELDS = {'amount': 3, 'cashback': 4, 'gratuity': 5, 'pan': 6, 'expiry': 7, 'issue': 8, 'start': 9,
                'when': 10, 'merchant': 11, 'tid': 12, 'scheme': 13, 'floor': 14, 'txn_id': 15, 'auth': 16,
                'cvm': 18, 'capture': 19, 'message': 20, 'avs_house': 21, 'avs_post': 22, 'csc': 23,
                'text': 24, 'registration': 27, 'token': 28}


def reply(result, final=True, **kw):
    f = [''] * 28
    f[0], f[1] = str(result), '1' if final else '0'
    for k, v in kw.items():
        f[REPLY_FIELDS[k] - 1] = '' if v is None else str(v)
    return f


class State:
    def __init__(self):
        self.lock = threading.Lock()
        self.logged_in = args.user if args.logged_in else (args.other_user or None)
        self.status_clients = []
        self.busy = False
        self.pending = None          # queue of (action, param) for the request waiting on prompts
        self.txn_no = itertools.count(1)
        self.tokens = {}             # token -> card tuple
        self.session = []            # journal since the last Z report
        self.journal = []            # everything since start
        self.last_receipt = None
        self.last_report = None
        self.offline = args.offline_txns
        self.started = datetime.now()


state = State()


def push(code, description, screen='', params=''):
    line = join(['S', code, description, screen, params])
    with state.lock:
        clients = list(state.status_clients)
    for c in clients:
        try:
            c.sendall(line)
        except OSError:
            with state.lock:
                if c in state.status_clients:
                    state.status_clients.remove(c)
    log('status >', code, description, screen, params)
    if args.step_delay:
        time.sleep(args.step_delay)


def push_idle():
    if state.logged_in is None:
        push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')
    else:
        push(READY, 'Ready', 'READY')


def wait_action(allowed, timeout):
    """Waits for a CONT in `allowed` (CancelTransaction always ends the wait). Returns (action, param),
    or (None, '') when the timeout passes first."""
    deadline = time.monotonic() + timeout
    while True:
        remaining = deadline - time.monotonic()
        if remaining <= 0:
            return None, ''
        try:
            action, param = state.pending.get(timeout=remaining)
        except queue.Empty:
            return None, ''
        if action == A_CANCEL or action in allowed:
            return action, param
        log('continue', action, 'not expected now; ignored')


def deliver_continue(fields):
    try:
        action = int(field(fields, 2))
    except ValueError:
        log('bad CONT record', fields)
        return
    param = field(fields, 3)
    log('continue <', action, '*****' if action == A_REPLACE_ACCOUNT and param else param)
    with state.lock:
        pending = state.pending
    if pending is not None:
        pending.put((action, param))
    elif action == A_RECONNECT:
        push_idle()
    else:
        log('no request is waiting; continue ignored')


class Txn(socketserver.StreamRequestHandler):
    def send(self, fields):
        try:
            self.wfile.write(join(fields))
            self.wfile.flush()
        except OSError as e:
            log('txn connection lost:', e)
        shown = list(fields)
        if shown[27]:
            shown[27] = '*' * (len(shown[27]) - 4) + shown[27][-4:]
        log('txn >', ','.join(escape(x) for x in shown).rstrip(','))

    owner = False                    # True for the connection that holds the terminal

    def release(self):
        if self.owner:
            self.owner = False
            with state.lock:
                state.busy = False
                state.pending = None

    def final(self, fields):
        self.send(fields)
        try:
            self.connection.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass
        # The terminal is free once the final reply is out; the statuses that follow may already
        # make a client send its next request.
        self.release()
        # The status that follows a final reply goes out a moment later, as the terminal settles.
        time.sleep(max(args.step_delay, 0.05))

    def handle(self):
        raw = self.rfile.readline()
        if not raw:
            return
        text = raw.decode('utf-8', 'replace').replace('\x06', '').rstrip('\r\n')
        fields = split(text)
        kind = fields[0].strip().upper()
        shown = list(fields)
        if kind == 'L2' and len(shown) > 2:
            shown[2] = '*****'
        log('txn <', ','.join(escape(x) for x in shown))
        if kind == 'CONT':
            deliver_continue(fields)
            return
        with state.lock:
            busy, state.busy = state.busy, True
            if not busy:
                state.pending = queue.Queue()
                self.owner = True
        if busy:
            self.final(reply(-1, message='TERMINAL BUSY'))
            return
        try:
            handler = {'L2': self.login, 'O': self.logout, 'T': self.transaction,
                       'REP': self.report, 'OLS': self.offline}.get(kind)
            if handler is None:
                self.final(reply(-1, message='UNKNOWN COMMAND ' + kind))
                push_idle()
            else:
                handler(fields)
        finally:
            self.release()

    # ---- login / logout -------------------------------------------------------------------------
    def login(self, f):
        user, password = field(f, 2), field(f, 3)
        if state.logged_in == user:
            self.final(reply(-84, message='USER ALREADY LOGGED IN'))
            push_idle()
            return
        if state.logged_in is not None:
            other = state.logged_in
            push(UNEXPECTED_LOGIN, 'Unexpected login', 'UNEXPECTED LOGIN', 'LOGGED IN AS ' + other)
            while True:
                action, param = wait_action({A_REPLACE_ACCOUNT, A_CANCEL_REPLACE}, args.prompt_timeout)
                if action == A_REPLACE_ACCOUNT and param == args.manager_pin:
                    state.logged_in = None
                    log('session of', other, 'replaced')
                    break
                if action == A_REPLACE_ACCOUNT:
                    push(UNEXPECTED_LOGIN, 'Unexpected login', 'INVALID MANAGER PIN', 'LOGGED IN AS ' + other)
                    continue
                self.final(reply(7, message='LOGIN CANCELLED'))
                push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')
                return
        if user == args.user and password == args.password:
            state.logged_in = user
            self.final(reply(0, message='USER %s LOGGED IN' % user))
            push(READY, 'Ready', 'READY')
        else:
            self.final(reply(7, message='INVALID USER ID OR PASSWORD'))
            push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')

    def logout(self, f):
        if state.logged_in is None:
            self.final(reply(-85, message='NO USER LOGGED IN'))
        else:
            user, state.logged_in = state.logged_in, None
            self.final(reply(0, message='USER %s LOGGED OUT' % user))
        push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')

    # ---- transactions -----------------------------------------------------------------------------
    def transaction(self, f):
        if state.logged_in is None:
            self.final(reply(-85, message='USER NOT LOGGED IN'))
            push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')
            return
        ttype, reference, account, registration = field(f, 3), field(f, 23), field(f, 24), field(f, 27).strip()
        try:
            modifier = int(field(f, 4) or '0', 16)
            amount = Decimal(field(f, 11))
        except (ValueError, InvalidOperation):
            self.final(reply(-1, message='INVALID T RECORD'))
            push_idle()
            return
        if ttype not in ('01', '02'):
            self.final(reply(-2, message='INVALID TRANSACTION TYPE'))
            push_idle()
            return
        register_only = registration == '2'
        refund = ttype == '02'
        cnp = bool(modifier & 0x1000)
        if not register_only and amount <= 0:
            push(INVALID_AMOUNT, 'Invalid amount', 'INVALID AMOUNT')
            self.final(reply(-1, amount=amount, message='INVALID AMOUNT'))
            push_idle()
            return
        kind = 'REGISTRATION' if register_only else 'REFUND' if refund else 'SALE'
        txn_id = '%06d' % next(state.txn_no)
        common = dict(amount='%.2f' % amount, merchant=args.merchant, tid=args.tid, txn_id=txn_id,
                      when=datetime.now().strftime('%Y%m%d%H%M%S'))

        def cancelled(message='TRANSACTION CANCELLED'):
            push(CANCELLING, 'Cancelling transaction', 'CANCELLING')
            push(TXN_CANCELLED, 'Transaction cancelled', 'CANCELLED')
            self.journal(kind, amount, reference, -99, None, '')
            self.final(reply(-99, message=message, **common))
            push_idle()

        push(STARTING, 'Starting transaction', kind)
        if account:
            card = state.tokens.get(account)
            if card is None:
                self.journal(kind, amount, reference, -15, None, '')
                self.final(reply(-15, message='ACCOUNT ON FILE NOT FOUND', **common))
                push_idle()
                return
            capture, cvm = 'ACCOUNT ON FILE', 'NOT PERFORMED'
        else:
            card = CARDS[int(hashlib.sha1(reference.encode()).hexdigest(), 16) % len(CARDS)]
            if cnp:
                push(KEY_IN, 'Key in card details', 'KEY IN CARD DETAILS', '%.2f' % amount)
                capture, cvm = 'KEYED', 'NOT PERFORMED'
            else:
                push(AWAITING_CARD, 'Awaiting card', 'INSERT, SWIPE OR TAP CARD', '%.2f' % amount)
                capture, cvm = 'ICC', 'PIN VERIFIED'
            no_card = amount in NO_CARD
            action, _ = wait_action(set(), args.card_timeout if no_card else args.card_delay)
            if action == A_CANCEL:
                return cancelled()
            if no_card:
                push(TXN_CANCELLED, 'Transaction cancelled', 'TIMEOUT WAITING FOR CARD')
                self.journal(kind, amount, reference, -135, None, '')
                self.final(reply(-135, message='TIMEOUT WAITING FOR CARD', **common))
                push_idle()
                return
            if not cnp:
                push(CARD_INSERTED, 'Card inserted', 'CARD INSERTED')
                if amount in SIGNATURE:
                    cvm = 'SIGNATURE VERIFIED'
                else:
                    push(PIN_ENTRY, 'PIN entry', 'ENTER PIN')
        scheme, pan, expiry = card
        card_fields = dict(scheme=scheme, pan=pan, expiry=expiry, capture=capture, cvm=cvm)
        if args.cashback_prompt and not refund and not register_only:
            push(CASHBACK, 'Waiting for cashback', 'CASHBACK?')
            action, _ = wait_action({A_NO_CASHBACK}, args.prompt_timeout)
            if action != A_NO_CASHBACK:
                return cancelled()
        push(AUTHORISING, 'Authorising transaction', 'PROCESSING')

        auth = '%06d' % (int(hashlib.sha1(('%s|%s|%s' % (reference, amount, txn_id)).encode()).hexdigest(), 16) % 1000000)
        token, message, result = '', '', 0
        if register_only:
            token = 'TKN' + uuid.uuid4().hex[:16].upper()
            state.tokens[token] = card
            auth, message = '', 'ACCOUNT REGISTERED'
        elif amount in DECLINE:
            result, auth, message = 5, '', 'DECLINED'
        elif amount in REFERRAL:
            push(VOICE_REFERRAL, 'Voice referral', 'VOICE REFERRAL', 'CALL 0800 000 000 MID ' + args.merchant)
            action, param = wait_action({A_REFERRAL_OK, A_REFERRAL_NO}, args.prompt_timeout)
            if action == A_REFERRAL_OK and param:
                auth, message = param, 'AUTHORISED BY REFERRAL'
            elif action == A_REFERRAL_NO:
                result, auth, message = 5, '', 'REFERRAL DECLINED'
            else:
                return cancelled()
        else:
            message = 'REFUND ACCEPTED' if refund else 'APPROVED'

        if result == 0 and cnp and not register_only:
            self.send(reply(0, final=False, auth=auth, avs_house='2', avs_post='2', csc='2',
                            message='CONFIRM AUTH CODE', **common, **card_fields))
            time.sleep(0.1)
            push(CONFIRM_AUTH, 'Confirm auth code', 'CONFIRM AUTH CODE', 'AUTH CODE: ' + auth)
            action, _ = wait_action({A_CONFIRM_AUTH, A_REJECT_AUTH}, args.prompt_timeout)
            if action == A_REJECT_AUTH:
                result, message = 7, 'AUTH CODE REJECTED'
            elif action != A_CONFIRM_AUTH:
                return cancelled()
        if result == 0 and amount in SIGNATURE and not register_only:
            push(SIGNATURE_REQ, 'Signature confirmation required', 'SIGNATURE OK?')
            action, _ = wait_action({A_CONFIRM_SIG, A_REJECT_SIG}, args.prompt_timeout)
            if action == A_REJECT_SIG:
                result, message = 7, 'SIGNATURE REJECTED'
            elif action != A_CONFIRM_SIG:
                return cancelled()

        push(FINAL_RESULT, 'Final result received', message)
        push(PRINTING_MERCHANT, 'Printing merchant receipt', 'PRINTING')
        if result == 0 and args.receipt_prompt:
            push(RECEIPT_REQ, 'Customer receipt required', 'PRINT CUSTOMER RECEIPT?')
            action, _ = wait_action({A_ACCEPT_RECEIPT, A_REJECT_RECEIPT}, args.prompt_timeout)
            if action == A_ACCEPT_RECEIPT:
                push(PRINTING_CUSTOMER, 'Printing customer receipt', 'PRINTING')
        if capture == 'ICC':
            push(REMOVE_CARD, 'Remove card', 'REMOVE CARD')
        self.journal(kind, amount, reference, result, card, auth, txn_id, capture, cvm)
        self.final(reply(result, auth=auth if result == 0 else '', message=message, token=token,
                         registration='1' if token else '0', **common, **card_fields))
        push(READY, 'Ready', 'READY')

    def journal(self, kind, amount, reference, result, card, auth, txn_id='', capture='', cvm=''):
        entry = dict(kind=kind, amount=amount, reference=reference, result=result, auth=auth, txn_id=txn_id,
                     scheme=card[0] if card else '', pan=card[1] if card else '', capture=capture, cvm=cvm,
                     when=datetime.now().strftime('%d/%m/%Y %H:%M:%S'))
        with state.lock:
            state.session.append(entry)
            state.journal.append(entry)
            if card:
                state.last_receipt = entry

    # ---- reports ---------------------------------------------------------------------------------
    def report(self, f):
        number = field(f, 2).strip()
        if state.logged_in is None:
            self.final(reply(-85, message='USER NOT LOGGED IN'))
            push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')
            return
        push(REQUESTING_REPORT, 'Requesting report', 'REQUESTING REPORT')
        name, text = self.build_report(number)
        if text is None:
            self.final(reply(-81, message=name))
            push(READY, 'Ready', 'READY')
            return
        push(PRINTING_MERCHANT, 'Printing merchant receipt', 'PRINTING ' + name)
        if number != '10':
            state.last_report = text
        self.final(reply(0, message=name + ' PRINTED', text=text, tid=args.tid))
        push(READY, 'Ready', 'READY')

    def build_report(self, n):
        header = ['TID %s  MID %s' % (args.tid, args.merchant), datetime.now().strftime('%d/%m/%Y %H:%M:%S')]

        def totals(entries):
            lines = []
            for kind in ('SALE', 'REFUND'):
                ok = [e for e in entries if e['kind'] == kind and e['result'] == 0]
                lines.append('%-8s %3d  %10.2f' % (kind + 'S', len(ok), sum((e['amount'] for e in ok), Decimal(0))))
            lines.append('DECLINED %3d' % len([e for e in entries if e['kind'] != 'REGISTRATION' and e['result'] != 0]))
            return lines

        def receipt(copy):
            e = state.last_receipt
            return ['*** %s COPY ***' % copy, e['kind'], '%s %s' % (e['scheme'], e['pan']), e['capture'], e['cvm'],
                    'AMOUNT %10.2f' % e['amount'], 'AUTH CODE %s' % (e['auth'] or '-'), 'TXN %s' % e['txn_id'],
                    'REF %s' % e['reference'], 'APPROVED' if e['result'] == 0 else 'DECLINED (%d)' % e['result'],
                    e['when']]

        with state.lock:
            session, journal = list(state.session), list(state.journal)
        if n == '1':
            with state.lock:
                state.session = []
            return 'Z REPORT', '\n'.join(['Z REPORT'] + header + totals(session) + ['SESSION CLOSED'])
        if n == '2':
            return 'X REPORT', '\n'.join(['X REPORT'] + header + totals(session))
        if n == '3':
            lines = ['%s %s %-12s %9.2f %s' % (e['txn_id'] or '------', e['kind'], e['scheme'] or '-', e['amount'],
                                               'OK' if e['result'] == 0 else e['result']) for e in session]
            return 'TXN REPORT', '\n'.join(['TRANSACTION REPORT'] + header + (lines or ['NO TRANSACTIONS']))
        if n == '5':
            schemes = sorted({e['scheme'] for e in session if e['scheme']})
            lines = ['%-12s %3d %10.2f' % (s, len([e for e in session if e['scheme'] == s and e['result'] == 0]),
                                          sum((e['amount'] for e in session if e['scheme'] == s and e['result'] == 0), Decimal(0)))
                     for s in schemes]
            return 'Q REPORT', '\n'.join(['Q REPORT'] + header + (lines or ['NO TRANSACTIONS']))
        if n == '10':
            if state.last_report is None:
                return 'NO REPORT TO REPRINT', None
            return 'LAST REPORT', state.last_report
        if n == '11':
            return 'OFFLINE REPORT', '\n'.join(['STORED OFFLINE TRANSACTIONS'] + header + ['COUNT %d' % state.offline])
        if n in ('101', '102'):
            if state.last_receipt is None:
                return 'NO RECEIPT TO REPRINT', None
            copy = 'CUSTOMER' if n == '101' else 'MERCHANT'
            return copy + ' RECEIPT', '\n'.join(receipt(copy))
        if n == '103':
            return 'SYSTEM INFO', '\n'.join(['SYSTEM INFORMATION'] + header + [
                'OCIUS PAYWARE STAND-IN', 'USER %s' % (state.logged_in or '-'),
                'UP SINCE %s' % state.started.strftime('%d/%m/%Y %H:%M:%S'),
                'TOKENS %d  OFFLINE %d' % (len(state.tokens), state.offline)])
        titles = {'201': 'LIVE STORE REPORT', '202': 'SESSION REPORT', '203': 'SUMMARY SETTLEMENT REPORT',
                  '204': 'DETAILED SETTLEMENT REPORT'}
        if n in titles:
            entries = session if n == '202' else journal
            lines = totals(entries)
            if n == '204':
                lines += ['%s %s %9.2f' % (e['txn_id'] or '------', e['kind'], e['amount']) for e in entries if e['result'] == 0]
            return titles[n], '\n'.join([titles[n]] + header + lines)
        return 'REPORT %s NOT AVAILABLE' % n, None

    def offline(self, f):
        if state.logged_in is None:
            self.final(reply(-85, message='USER NOT LOGGED IN'))
            push(LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED')
            return
        with state.lock:
            count, state.offline = state.offline, 0
        push(AUTHORISING, 'Authorising transaction', 'SUBMITTING OFFLINE TRANSACTIONS')
        message = '%d OFFLINE TRANSACTIONS SUBMITTED' % count if count else 'NO OFFLINE TRANSACTIONS'
        self.final(reply(0, message=message, text=count))
        push(READY, 'Ready', 'READY')


class Status(socketserver.BaseRequestHandler):
    def handle(self):
        conn = self.request
        conn.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        with state.lock:
            state.status_clients.append(conn)
        log('status client connected', self.client_address)
        try:
            if state.logged_in is None:
                conn.sendall(join(['S', LOGIN_REQUIRED, 'Login required', 'LOGIN REQUIRED', '']))
            else:
                conn.sendall(join(['S', READY, 'Ready', 'READY', '']))
            buf = b''
            while True:
                data = conn.recv(4096)
                if not data:
                    break
                buf += data
                while b'\n' in buf:
                    raw, buf = buf.split(b'\n', 1)
                    fields = split(raw.decode('utf-8', 'replace').replace('\x06', '').rstrip('\r'))
                    if fields[0].strip().upper() == 'CONT':
                        deliver_continue(fields)
                    elif raw.strip():
                        log('status <', raw, '(ignored)')
        except OSError:
            pass
        finally:
            with state.lock:
                if conn in state.status_clients:
                    state.status_clients.remove(conn)
            log('status client gone', self.client_address)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    txn = Server(('127.0.0.1', args.txn_port), Txn)
    status = Server(('127.0.0.1', args.status_port), Status)
    for s in (txn, status):
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print('LISTENING %d %d' % (txn.server_address[1], status.server_address[1]), flush=True)
    log('user %s, logged in: %s' % (args.user, state.logged_in or '-'))
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    main()
