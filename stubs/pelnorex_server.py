#!/usr/bin/env python3
"""Stand-in for the Pelnorex/GAT controller server ("GAT Connect", the remote FUNLINE client) that the
Device Manager's Pelnorex client (PelnorexClient, used by DriverPelnorex) talks to over TCP.

Start it with

  python3 stubs/pelnorex_server.py [--port 0] [--password P] [--device ID:TYPE[:IP[:PORT]] ...]
                                   [--utf8] [--split N]

It listens on 127.0.0.1 (--port 0, the default, picks a free port) and prints "LISTENING <port>" on
stdout before anything else. Point the Pelnorex device's IpAddress/Port at it.

Wire format (both ways): 0x02 + UTF-8 JSON + 0x03, one command per frame; an incoming payload may
also be "*ziped*" + base64(gzip(JSON)). Commands are recognised by "Caption". What is sent is plain
ASCII JSON (non-ASCII characters are \\u-escaped), or with --utf8 UTF-8 JSON as it is. With --split N
each frame is written in two parts: its first N bytes go out in one write with the rest of the frame
before it, and its rest waits for the next frame (or 0.2 s), so a read can end inside a frame.

Login: the client sends AuthenticationRequestA. With an empty --password (the default) the answer is
AuthenticationResponseA {"LoggedIn": true} and the connection is logged in at once. Otherwise the
answer carries AuthenticationString = Base64(AES-256-CBC-PKCS7(UTF-16LE(challenge))) with the key
UTF-16LE(password) zero-padded or cut to 32 bytes and the IV the first 16 bytes of the key (AES is done in
pure Python here); the client must send the decrypted challenge back in AuthenticationRequestB, and
gets AuthenticationResponseB {"LoggedIn": true} or {"LoggedIn": false}. "LOGIN <peer> OK" or
"LOGIN <peer> FAILED" is printed. Requests on a connection that is not logged in are answered with a
failed RequestStatus ("Not logged in").

Answers (RequestId = the request's Id, RequestStatus.Successful/ResultText) come from the server's
own device list, kept in memory only (nothing is persisted): DC_GetAdapterVersionRequest,
DC_SetClientNameRequest / DC_GetClientNameRequest (per connection), DC_GetDevicesRequest
(Parameters = {deviceId: {DeviceId, DeviceType, Port, RemoteLocation, State}}),
DC_AddFunlineDeviceRequest / DC_AddCardReaderDeviceRequest (UniqueDeviceId and Parameters
deviceType, remoteLocation, tcpPort; refused for a missing or duplicate id or an unknown type; a new
device is "Stopped"), FL_StartRequest / FL_StopRequest ("Running" / "Stopped") and
DC_RemoveDeviceRequest (refused for an unknown id). --device ID:TYPE[:IP[:PORT]] adds a device at
start (TYPE is a ManagedDeviceType name such as GATAccess, GATReturn or GATWriter6000F).

Every frame received is printed as "RECV <caption> <json>". Card reads are made from standard input,
one command a line, and go to every logged-in connection:

  CARD <deviceId> <cardNo> [antenna] [lockerInUse]
      sends FL_CardIdentificationRequest {UniqueDeviceId, Parameters{CardUniqueNumber, AntennaNumber
      (default "1"), LockerInUse ("true"/"false", default "false")}} and prints
      "SENT FL_CardIdentificationRequest <requestId> <deviceId> <cardNo> TO <n>". The client's
      FL_CardIdentificationResponse is printed as
      "CARDRESPONSE <requestId> <deviceId> <cardNo> AUTHORIZED|DENIED ReleaseImmediately=<v> Texts=<json string>".
  DETECT <deviceId> <cardNo>
      sends CR_CardDetectedNotification {UniqueDeviceId, Parameters{CardUniqueNumber}} and prints
      "SENT CR_CardDetectedNotification <deviceId> <cardNo> TO <n>".

The device must be in the server's list. Other diagnostics go to stderr. The end of standard input
does not stop the server; Ctrl-C or SIGTERM does.
"""
import argparse, base64, gzip, json, sys, threading, uuid
from standin_server import log, say, serve_forever

STX, ETX = 0x02, 0x03
ZERO_GUID = '00000000-0000-0000-0000-000000000000'
DEVICE_TYPES = ['GATAccess', 'GATCash', 'GATCentral', 'GATInfo', 'GATReturn', 'GATTime', 'GATVendo',
                'GATecoTime', 'GATWriter5200', 'GATWriter5250', 'GATWriter5300', 'GATWriter5310',
                'GATWriter6000F', 'GATWriter6000ISO', 'GATWriter5350', 'GATNetWriter', 'GATMobile',
                'GATVending6150']
TYPE_NAMES = {t.lower(): t for t in DEVICE_TYPES}


# ---------------------------------------------------------------- AES-256-CBC (encryption only)
def _xtime(a):
    a <<= 1
    return (a ^ 0x11B) if a & 0x100 else a


def _make_sbox():
    sbox = [0] * 256
    p = q = 1
    while True:
        p = p ^ _xtime(p)                     # p * 3
        q ^= q << 1; q ^= q << 2; q ^= q << 4  # q / 3
        q &= 0xFF
        if q & 0x80:
            q ^= 0x09
        rot = lambda x, s: ((x << s) | (x >> (8 - s))) & 0xFF
        sbox[p] = q ^ rot(q, 1) ^ rot(q, 2) ^ rot(q, 3) ^ rot(q, 4) ^ 0x63
        if p == 1:
            break
    sbox[0] = 0x63
    return sbox


SBOX = _make_sbox()


def _round_keys(key):
    w = [list(key[4 * i:4 * i + 4]) for i in range(8)]
    rcon = 1
    for i in range(8, 60):
        t = list(w[i - 1])
        if i % 8 == 0:
            t = [SBOX[b] for b in t[1:] + t[:1]]
            t[0] ^= rcon
            rcon = _xtime(rcon)
        elif i % 8 == 4:
            t = [SBOX[b] for b in t]
        w.append([a ^ b for a, b in zip(w[i - 8], t)])
    return [sum(w[4 * r:4 * r + 4], []) for r in range(15)]


def _encrypt_block(rk, block):
    s = [b ^ k for b, k in zip(block, rk[0])]
    for rnd in range(1, 15):
        s = [SBOX[b] for b in s]
        s = [s[((c + r) % 4) * 4 + r] for c in range(4) for r in range(4)]   # ShiftRows
        if rnd != 14:                                                         # MixColumns
            m = []
            for c in range(4):
                a = s[4 * c:4 * c + 4]
                x = a[0] ^ a[1] ^ a[2] ^ a[3]
                m += [a[i] ^ x ^ _xtime(a[i] ^ a[(i + 1) % 4]) for i in range(4)]
            s = m
        s = [b ^ k for b, k in zip(s, rk[rnd])]
    return s


def aes256_cbc_pkcs7_encrypt(key, iv, data):
    rk = _round_keys(key)
    pad = 16 - len(data) % 16
    data = data + bytes([pad]) * pad
    out, prev = bytearray(), list(iv)
    for i in range(0, len(data), 16):
        prev = _encrypt_block(rk, [a ^ b for a, b in zip(data[i:i + 16], prev)])
        out += bytes(prev)
    return bytes(out)


def encrypt_challenge(challenge, password):
    """Base64(AES-256-CBC-PKCS7(UTF-16LE(challenge))), key = UTF-16LE(password) zero-padded or cut to 32 bytes,
    IV = first 16 bytes of the key (what the client's DecryptString undoes)."""
    key = (password.encode('utf-16-le') + bytes(32))[:32]
    return base64.b64encode(aes256_cbc_pkcs7_encrypt(key, key[:16], challenge.encode('utf-16-le'))).decode('ascii')


# ---------------------------------------------------------------- arguments and state
def device_arg(text):
    parts = text.split(':')
    if len(parts) < 2 or not parts[0] or parts[1].lower() not in TYPE_NAMES or len(parts) > 4 \
            or (len(parts) == 4 and not parts[3].isdigit()):
        raise argparse.ArgumentTypeError('expected ID:TYPE[:IP[:PORT]] with a ManagedDeviceType name, got %r' % text)
    return {'DeviceId': parts[0], 'DeviceType': TYPE_NAMES[parts[1].lower()],
            'Port': int(parts[3]) if len(parts) == 4 else 8000,
            'RemoteLocation': parts[2] if len(parts) > 2 else '', 'State': 'Stopped'}


p = argparse.ArgumentParser(description='Stand-in for the Pelnorex/GAT controller server (see the module docstring).')
p.add_argument('--port', type=int, default=0)
p.add_argument('--password', default='')
p.add_argument('--device', type=device_arg, action='append', default=[], metavar='ID:TYPE[:IP[:PORT]]')
p.add_argument('--utf8', action='store_true')
p.add_argument('--split', type=int, default=0, metavar='N')
args = p.parse_args()

state_lock = threading.Lock()
clients = set()
DEVICES = {}                # deviceId -> device dict, in insertion order
for d in args.device:
    DEVICES.setdefault(d['DeviceId'], d)
PENDING = {}                # card identification request id -> (deviceId, cardNo)


def status(ok, text=''):
    return {'Cancelled': False, 'Errors': [] if ok else [text], 'ResultCode': 0 if ok else 1,
            'ResultText': text, 'Successful': ok, 'Warnings': []}


def flag_text(value):
    return 'true' if str(value).strip().lower() in ('1', 'true', 'yes', 'y') else 'false'


class Client:
    def __init__(self, sock, peer):
        self.sock = sock
        self.peer = peer
        self.write_lock = threading.Lock()
        self.logged_in = False
        self.challenge = None
        self.client_name = ''
        self.held = b''              # --split: the rest of the last frame, not yet written
        self.flush_timer = None

    def send(self, command):
        data = bytes([STX]) + json.dumps(command, ensure_ascii=not args.utf8).encode('utf-8') + bytes([ETX])
        try:
            with self.write_lock:
                if args.split:
                    data, self.held = self.held + data[:args.split], data[args.split:]
                    if self.flush_timer is not None:
                        self.flush_timer.cancel()
                    self.flush_timer = threading.Timer(0.2, self.flush)
                    self.flush_timer.start()
                self.sock.sendall(data)
            return True
        except OSError:
            return False

    def flush(self):
        try:
            with self.write_lock:
                data, self.held = self.held, b''
                self.sock.sendall(data)
        except OSError:
            pass

    def respond(self, request, ok=True, text='', parameters=None, device_id=None, caption=None):
        name = request.get('Caption') or ''
        if caption is None:
            caption = name[:-len('Request')] + 'Response' if name.endswith('Request') else name + 'Response'
        command = {'Parameters': parameters if parameters is not None else {}, 'Caption': caption,
                   'Id': str(uuid.uuid4()), 'IsNotification': False, 'IsResponse': True,
                   'RequestId': request.get('Id') or ZERO_GUID, 'RequestStatus': status(ok, text)}
        if device_id is not None:
            command['UniqueDeviceId'] = device_id
        self.send(command)

    def handle(self, cmd):
        caption = cmd.get('Caption') or ''
        params = cmd.get('Parameters') or {}
        device_id = cmd.get('UniqueDeviceId')

        if caption == 'AuthenticationRequestA':
            if not args.password:
                self.logged_in = True
                say('LOGIN %s OK' % self.peer)
                self.send({'Parameters': {}, 'Caption': 'AuthenticationResponseA', 'Id': str(uuid.uuid4()),
                           'IsNotification': False, 'IsResponse': True, 'LoggedIn': True,
                           'RequestId': cmd.get('Id') or ZERO_GUID, 'RequestStatus': status(True)})
            else:
                self.logged_in = False
                self.challenge = uuid.uuid4().hex
                self.send({'Parameters': {}, 'Caption': 'AuthenticationResponseA', 'Id': str(uuid.uuid4()),
                           'IsNotification': False, 'IsResponse': True, 'LoggedIn': False,
                           'AuthenticationString': encrypt_challenge(self.challenge, args.password),
                           'RequestId': cmd.get('Id') or ZERO_GUID, 'RequestStatus': status(True)})
            return

        if caption == 'AuthenticationRequestB':
            answer = cmd.get('AuthenticationString')
            ok = not args.password or (self.challenge is not None and answer == self.challenge)
            self.logged_in = ok
            self.challenge = None if ok else self.challenge
            say('LOGIN %s %s' % (self.peer, 'OK' if ok else 'FAILED'))
            self.send({'Parameters': {}, 'Caption': 'AuthenticationResponseB', 'Id': str(uuid.uuid4()),
                       'IsNotification': False, 'IsResponse': True, 'LoggedIn': ok,
                       'RequestId': cmd.get('Id') or ZERO_GUID,
                       'RequestStatus': status(ok, '' if ok else 'Authentication failed')})
            return

        if caption == 'FL_CardIdentificationResponse':
            self.card_response(cmd, params)
            return

        if not caption.endswith('Request'):
            log('%s: no answer for %r' % (self.peer, caption))
            return
        if not self.logged_in:
            self.respond(cmd, False, 'Not logged in', device_id=device_id)
            return

        if caption == 'DC_GetAdapterVersionRequest':
            self.respond(cmd, parameters={'Result': 'Pelnorex stand-in 1.0'})
        elif caption == 'DC_SetClientNameRequest':
            self.client_name = str(params.get('name') or '')
            self.respond(cmd)
        elif caption == 'DC_GetClientNameRequest':
            self.respond(cmd, parameters={'Result': self.client_name})
        elif caption == 'DC_GetDevicesRequest':
            with state_lock:
                listed = {k: dict(v) for k, v in DEVICES.items()}
            self.respond(cmd, parameters=listed)
        elif caption in ('DC_AddFunlineDeviceRequest', 'DC_AddCardReaderDeviceRequest'):
            ok, text = self.add_device(device_id, params)
            self.respond(cmd, ok, text, device_id=device_id)
        elif caption in ('FL_StartRequest', 'FL_StopRequest', 'DC_RemoveDeviceRequest'):
            with state_lock:
                device = DEVICES.get(device_id)
                if device is None:
                    ok, text = False, 'Unknown device %s' % device_id
                elif caption == 'DC_RemoveDeviceRequest':
                    del DEVICES[device_id]
                    ok, text = True, ''
                else:
                    device['State'] = 'Running' if caption == 'FL_StartRequest' else 'Stopped'
                    ok, text = True, ''
            self.respond(cmd, ok, text, device_id=device_id)
        else:
            self.respond(cmd, False, 'Unknown command %s' % caption, device_id=device_id)

    def add_device(self, device_id, params):
        type_name = TYPE_NAMES.get(str(params.get('deviceType') or '').lower())
        if not device_id:
            return False, 'UniqueDeviceId is required'
        if type_name is None:
            return False, 'Unknown device type %s' % params.get('deviceType')
        try:
            port = int(params.get('tcpPort') or 0)
        except (TypeError, ValueError):
            return False, 'Invalid tcpPort %s' % params.get('tcpPort')
        with state_lock:
            if device_id in DEVICES:
                return False, 'A device with id %s already exists' % device_id
            DEVICES[device_id] = {'DeviceId': device_id, 'DeviceType': type_name, 'Port': port,
                                  'RemoteLocation': str(params.get('remoteLocation') or ''), 'State': 'Stopped'}
        return True, ''

    def card_response(self, cmd, params):
        request_id = str(cmd.get('RequestId') or '')
        with state_lock:
            device_id, card_no = PENDING.pop(request_id.lower(), ('-', '-'))
        if device_id == '-':
            log('%s: FL_CardIdentificationResponse for an unknown request %s' % (self.peer, request_id))
        authorized = str(params.get('IsAuthorized', '')).lower() == 'true'
        say('CARDRESPONSE %s %s %s %s ReleaseImmediately=%s Texts=%s' % (
            request_id, device_id, card_no, 'AUTHORIZED' if authorized else 'DENIED',
            params.get('ReleaseImmediately'), json.dumps(params.get('Texts'))))

    def serve(self):
        buf = bytearray()
        try:
            while True:
                data = self.sock.recv(65536)
                if not data:
                    break
                buf += data
                while True:
                    start = buf.find(bytes([STX]))
                    if start < 0:
                        buf.clear()
                        break
                    end = buf.find(bytes([ETX]), start + 1)
                    if end < 0:
                        del buf[:start]
                        break
                    payload = bytes(buf[start + 1:end]).decode('utf-8', 'replace')
                    del buf[:end + 1]
                    self.received(payload)
        except OSError:
            pass
        finally:
            with state_lock:
                clients.discard(self)
            try:
                self.sock.close()
            except OSError:
                pass
            log('%s: disconnected' % (self.peer,))

    def received(self, payload):
        if payload.startswith('*ziped*'):
            try:
                payload = gzip.decompress(base64.b64decode(payload[7:])).decode('utf-8')
            except Exception as e:
                say('RECV ? %s' % payload)
                log('%s: bad zipped payload: %s' % (self.peer, e))
                return
        try:
            cmd = json.loads(payload)
            if not isinstance(cmd, dict):
                raise ValueError('not an object')
        except ValueError as e:
            say('RECV ? %s' % ' '.join(payload.split()))
            log('%s: bad JSON: %s' % (self.peer, e))
            return
        say('RECV %s %s' % (cmd.get('Caption'), json.dumps(cmd, separators=(',', ':'))))
        try:
            self.handle(cmd)
        except Exception as e:       # keep serving whatever a single command does
            log('%s: error handling %s: %r' % (self.peer, cmd.get('Caption'), e))


# ---------------------------------------------------------------- server-initiated commands
def targets():
    with state_lock:
        return [c for c in clients if c.logged_in]


def known_device(device_id):
    with state_lock:
        if device_id in DEVICES:
            return True
    say('ERROR unknown device %s' % device_id)
    return False


def card(device_id, card_no, antenna='1', locker_in_use='false'):
    if not known_device(device_id):
        return
    request_id = str(uuid.uuid4())
    command = {'Parameters': {'CardUniqueNumber': card_no, 'AntennaNumber': antenna,
                              'LockerInUse': flag_text(locker_in_use)},
               'Caption': 'FL_CardIdentificationRequest', 'Id': request_id, 'IsNotification': False,
               'IsResponse': False, 'RequestId': request_id, 'UniqueDeviceId': device_id}
    with state_lock:
        PENDING[request_id] = (device_id, card_no)
    sent = sum(1 for c in targets() if c.send(command))
    say('SENT FL_CardIdentificationRequest %s %s %s TO %d' % (request_id, device_id, card_no, sent))


def detect(device_id, card_no):
    if not known_device(device_id):
        return
    command = {'Parameters': {'CardUniqueNumber': card_no}, 'Caption': 'CR_CardDetectedNotification',
               'Id': str(uuid.uuid4()), 'IsNotification': True, 'IsResponse': False,
               'RequestId': ZERO_GUID, 'UniqueDeviceId': device_id}
    sent = sum(1 for c in targets() if c.send(command))
    say('SENT CR_CardDetectedNotification %s %s TO %d' % (device_id, card_no, sent))


def read_stdin():
    for raw in sys.stdin:
        parts = raw.split()
        if not parts:
            continue
        word = parts[0].upper()
        if word == 'CARD' and 3 <= len(parts) <= 5:
            card(*parts[1:])
        elif word == 'DETECT' and len(parts) == 3:
            detect(parts[1], parts[2])
        else:
            log('? expected: CARD <deviceId> <cardNo> [antenna] [lockerInUse] | DETECT <deviceId> <cardNo>')


def accept(sock, peer):
    client = Client(sock, peer)
    with state_lock:
        clients.add(client)
    log('%s: connected' % (client.peer,))
    threading.Thread(target=client.serve, daemon=True).start()


def main():
    serve_forever(args.port, read_stdin, accept)


if __name__ == '__main__':
    main()
