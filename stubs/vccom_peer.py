#!/usr/bin/env python3
"""Stand-in for the POS program at the far end of the VcCom (Citrix virtual channel) link.

It listens on loopback for the Device Manager's VcCom session stand-in (stubs/VcComSessionClass.cs,
which connects to TORRADOR_VCCOM_PEER=127.0.0.1:<port>), sends each message it is given and prints
each message it receives, joining sliced messages back together.

  python3 stubs/vccom_peer.py --port 5090 [--name POSCLIENT] ["SUBJECT[@deviceid] NAME=VALUE ..." ...]

The given messages are sent once the Device Manager connects (start with "CONNECT", since the VcCom
side sends only to peers that announced themselves), then one per line from standard input.
"""
import argparse, base64, socket, sys, threading, uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import quoteattr

SLICE_PREFIX = 'PFIX+#@?=P'
SLICE_END = 'SLICE_END'

p = argparse.ArgumentParser()
p.add_argument('--port', type=int, default=5090)
p.add_argument('--name', default='POSCLIENT')
p.add_argument('messages', nargs='*')
args = p.parse_args()


def build(line):
    parts = line.split()
    head = parts[0].split('@')
    device = head[1] if len(head) > 1 else '-1'
    if parts[0] == 'CONNECT' and not any(x.startswith('PROGRAMNAME=') for x in parts[1:]):
        parts.append('PROGRAMNAME=' + args.name)
    params = ''.join('<parameters name=%s value=%s />' % (quoteattr(x.split('=', 1)[0]), quoteattr(x.split('=', 1)[1]))
                     for x in parts[1:])
    return '<message deviceid=%s subject=%s>%s<msgid>%s</msgid><isretry>false</isretry></message>' % (
        quoteattr(device), quoteattr(head[0]), params, uuid.uuid4())


def describe(text):
    root = ET.fromstring(text[text.index('<message'):])
    params = ', '.join('%s=%s' % (e.get('name'), (e.get('value') or '')[:100]) for e in root.findall('parameters'))
    return '%s %s { %s }' % (root.get('deviceid'), root.get('subject'), params)


server = socket.socket()
server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
server.bind(('127.0.0.1', args.port))
server.listen(1)
print('LISTENING %d' % server.getsockname()[1], flush=True)
conn, _ = server.accept()
print('CONNECTED', flush=True)
out = conn.makefile('w', encoding='utf-8', newline='\n')


def send(line):
    if line.strip():
        text = build(line.strip())
        out.write('RECV %s %s %s\n' % (args.name, '1', base64.b64encode(text.encode()).decode()))
        out.flush()
        print('SENT ' + describe(text), flush=True)


def receive():
    slices = {}
    for line in conn.makefile('r', encoding='utf-8'):
        _, to_name, data = line.rstrip('\n').split(' ', 2)
        text = base64.b64decode(data).decode()
        if text.startswith(SLICE_PREFIX):
            piece = ET.fromstring(text[len(SLICE_PREFIX):].strip())
            if piece.get('msg') != SLICE_END:
                slices.setdefault(piece.get('id'), []).append(piece.get('msg'))
                continue
            text = ''.join(slices.pop(piece.get('id'), []))
        print('RECV ' + describe(text), flush=True)
    print('CLOSED', flush=True)
    sys.exit(0)


threading.Thread(target=receive, daemon=True).start()
for m in args.messages:
    send(m)
for line in sys.stdin:
    send(line)
threading.Event().wait()
