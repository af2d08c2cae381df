#!/usr/bin/env python3
"""Stand-in for the Torrador Devices API (the server the Device Manager registers with).

A small loopback HTTP server answering the calls the program's ApiClient makes, on the same
routes, from state it keeps: the setup tokens it was started with, the access and refresh tokens
it issued, the workstation registered under this machine's host name, its gates, which
barcodes/members are allowed at which gate, and the card payments saved.

  python3 stubs/devices_api.py --port 5080 --setup-token SETUP1 --gate 1 --gate 2:exit \
      --allow 1234:1 --allow M100:* --payment-login user:secret:opts

Prints "LISTENING <port>" once it is ready (--port 0 picks a free port).
"""
import argparse, json, socket, sys, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

p = argparse.ArgumentParser()
p.add_argument('--port', type=int, default=5080)
p.add_argument('--setup-token', action='append', default=[])
p.add_argument('--workstation', default=socket.gethostname())
p.add_argument('--gate', action='append', default=[], help='N or N:exit')
p.add_argument('--allow', action='append', default=[], help='BARCODE:GATE or BARCODE:*')
p.add_argument('--payment-login', default='', help='user:password:options')
p.add_argument('--access-minutes', type=float, default=60)
p.add_argument('--ws-port', default='40789')
p.add_argument('--allowed-origin', default='http://localhost')
p.add_argument('--browser', default='true')
p.add_argument('--max-message-size', type=int, default=None)
args = p.parse_args()

LOCATION = str(uuid.uuid4())
WORKSTATION = str(uuid.uuid4())
access_tokens = {}     # token -> expiry time
refresh_tokens = set()
payments = []
gates = [{'GateNumber': int(g.split(':')[0]), 'IsExitGate': g.endswith(':exit')} for g in args.gate]
allowed = [tuple(a.rsplit(':', 1)) for a in args.allow]


def issue_tokens():
    access, refresh = 'access-' + uuid.uuid4().hex, str(uuid.uuid4())
    access_tokens[access] = time.time() + args.access_minutes * 60
    refresh_tokens.add(refresh)
    return access, refresh


def is_allowed(barcode, gate):
    return any(b == barcode and (g == '*' or (gate is not None and g == str(gate))) for b, g in allowed)


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *a):
        sys.stderr.write('devices_api: ' + (fmt % a) + '\n')

    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, code, message):
        self.reply(status, {'Code': code, 'Message': message})

    def bearer(self):
        h = self.headers.get('Authorization', '')
        return h[7:] if h.startswith('Bearer ') else None

    def body(self):
        n = int(self.headers.get('Content-Length') or 0)
        return json.loads(self.rfile.read(n) or b'{}')

    def authorised(self):
        token = self.bearer()
        if token not in access_tokens:
            self.error(401, 'UNAUTHORIZED', 'Unknown access token')
            return False
        if access_tokens[token] < time.time():
            self.error(401, 'TOKEN_EXPIRED', 'Access token has expired')
            return False
        return True

    def do_GET(self):
        url = urlparse(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        if url.path == '/stub/payments':
            return self.reply(200, payments)
        if not self.authorised():
            return
        if url.path == '/api/settings/locale':
            return self.reply(200, {'Culture': 'en-GB', 'CurrencySymbol': '£'})
        if url.path in ('/api/devicemanager/configuration', '/api/gates', '/api/devicemanager/paymentdevice'):
            guid = q.get('locationGuid', q.get('workstationLocationGuid'))
            if guid != WORKSTATION:
                return self.error(404, 'NOT_FOUND', 'Unknown workstation location ' + str(guid))
            if url.path == '/api/gates':
                return self.reply(200, gates)
            if url.path == '/api/devicemanager/paymentdevice':
                if not args.payment_login:
                    return self.reply(200, {'ErrorMessage': 'No payment device is configured for this workstation'})
                user, password, options = (args.payment_login.split(':', 2) + ['', ''])[:3]
                return self.reply(200, {'UserName': user, 'Password': password, 'Options': options})
            return self.reply(200, {'WebSocketPort': args.ws_port, 'WebSocketAllowedOrigin': args.allowed_origin,
                                    'BrowserConnectionEnabled': args.browser.lower() == 'true',
                                    'MaxMessageSizeLimit': args.max_message_size})
        self.error(404, 'NOT_FOUND', 'No route ' + url.path)

    def do_POST(self):
        path = urlparse(self.path).path
        body = self.body()
        if path == '/api/auth/setup':
            if self.bearer() not in args.setup_token or body.get('SetupJwt') != self.bearer():
                return self.error(401, 'INVALID_SETUP_TOKEN', 'The setup token is not valid')
            access, refresh = issue_tokens()
            return self.reply(200, {'LocationGuid': LOCATION, 'LocationName': 'Stand-in Leisure Centre',
                                    'AccessJwt': access, 'RefreshToken': refresh,
                                    'WorkstationLocationGuid': WORKSTATION, 'WorkstationLocationName': args.workstation,
                                    'DeviceName': 'Device Manager ' + args.workstation, 'DeviceTypeId': 2})
        if path == '/api/auth/refresh':
            token = body.get('RefreshToken')
            if token not in refresh_tokens:
                return self.error(403, 'INVALID_REFRESH_TOKEN', 'The refresh token is not valid')
            refresh_tokens.discard(token)
            access, refresh = issue_tokens()
            return self.reply(200, {'AccessJwt': access, 'RefreshToken': refresh})
        if not self.authorised():
            return
        if body.get('WorkstationLocationGuid', WORKSTATION) != WORKSTATION:
            return self.error(404, 'NOT_FOUND', 'Unknown workstation location')
        if path == '/api/access/entry':
            barcode, gate = body.get('Barcode'), body.get('GateNumber')
            ok = is_allowed(barcode, gate)
            return self.reply(200, {'EntryAllowed': ok, 'HideNotification': False,
                                    'NotificationTitle': 'Access ' + ('allowed' if ok else 'denied'),
                                    'NotificationMessage': '%s at gate %s' % (barcode, gate),
                                    'EntryNote': '' if ok else 'Not a member for this gate',
                                    'DetailsJson': json.dumps({'Barcode': barcode, 'Gate': gate, 'Allowed': ok}),
                                    'ReleaseGateImmediately': False})
        if path == '/api/access/barcodeprocesstype':
            barcode, gate = body.get('Barcode'), body.get('GateNumber')
            known = any(b == barcode for b, g in allowed)
            return self.reply(200, {'IsAccessControl': known, 'GateNumberNeeded': known and gate is None,
                                    'OwnerType': None, 'OwnerId': None})
        if path == '/api/payments/card':
            payments.append(body)
            return self.reply(200, len(payments))
        self.error(404, 'NOT_FOUND', 'No route ' + path)


server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
print('LISTENING %d' % server.server_address[1], flush=True)
server.serve_forever()
