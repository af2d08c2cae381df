#!/usr/bin/env python3
"""Stand-in for the server behind SCANDOCUMENT's UPLOADURL (where the document scanner posts the
scanned document). A loopback HTTP server that keeps every file it receives, in memory and in a
folder, and gives them back.

  python3 stubs/upload_server.py --port 5082 [--dir /tmp/uploads] [--max-bytes N]

Prints "LISTENING <port>" once it is ready (--port 0 picks a free port).

  POST or PUT <any path>   multipart/form-data: each part with a file name is kept; any other body is
                           kept whole, named after the path's last segment. Answers 201 with the list
                           of what was kept (JSON). A body over --max-bytes is refused with 413.
  GET /uploads             the list of everything kept: id, path, field, filename, content_type, size,
                           sha256, saved_as.
  GET /uploads/<id>        the kept file's bytes, with its content type.
"""
import argparse, hashlib, json, os, re, sys, tempfile, threading
from email.parser import BytesParser
from email import policy
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, unquote

p = argparse.ArgumentParser()
p.add_argument('--port', type=int, default=5082)
p.add_argument('--dir', default=None, help='where the files are written (default: a new temp folder)')
p.add_argument('--max-bytes', type=int, default=None, help='refuse larger request bodies with 413')
args = p.parse_args()

folder = args.dir or tempfile.mkdtemp(prefix='uploads-')
os.makedirs(folder, exist_ok=True)
uploads = []          # dicts, with 'data' kept beside the description
lock = threading.Lock()


def safe_name(name):
    name = os.path.basename(name or '') or 'upload'
    return re.sub(r'[^A-Za-z0-9._-]', '_', name)


def keep(path, field, filename, content_type, data):
    with lock:
        n = len(uploads) + 1
        saved_as = os.path.join(folder, '%d-%s' % (n, safe_name(filename)))
        with open(saved_as, 'wb') as f:
            f.write(data)
        entry = {'id': n, 'path': path, 'field': field, 'filename': filename, 'content_type': content_type,
                 'size': len(data), 'sha256': hashlib.sha256(data).hexdigest(), 'saved_as': saved_as}
        uploads.append(dict(entry, data=data))
    sys.stderr.write('upload_server: kept %s (%s, %d bytes) from %s as %s\n' % (filename, content_type, len(data), path, saved_as))
    return entry


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *a):
        sys.stderr.write('upload_server: ' + (fmt % a) + '\n')

    def send(self, status, data, content_type='application/json'):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def reply(self, status, body):
        self.send(status, json.dumps(body).encode())

    def do_GET(self):
        path = urlparse(self.path).path.rstrip('/')
        with lock:
            listed = [{k: v for k, v in u.items() if k != 'data'} for u in uploads]
            by_id = {str(u['id']): u for u in uploads}
        if path == '/uploads':
            return self.reply(200, listed)
        m = re.fullmatch(r'/uploads/(\d+)', path)
        if m and m.group(1) in by_id:
            u = by_id[m.group(1)]
            return self.send(200, u['data'], u['content_type'] or 'application/octet-stream')
        self.reply(404, {'error': 'nothing at ' + path})

    def do_PUT(self):
        self.do_POST()

    def do_POST(self):
        path = urlparse(self.path).path
        length = int(self.headers.get('Content-Length') or 0)
        if args.max_bytes is not None and length > args.max_bytes:
            # The body is read all the same, so the client sees the answer rather than a reset.
            self.rfile.read(length)
            return self.reply(413, {'error': 'the upload is %d bytes; at most %d are taken' % (length, args.max_bytes)})
        body = self.rfile.read(length)
        content_type = self.headers.get('Content-Type', 'application/octet-stream')
        kept = []
        if content_type.lower().startswith('multipart/form-data'):
            message = BytesParser(policy=policy.HTTP).parsebytes(
                b'Content-Type: ' + content_type.encode('latin-1') + b'\r\n\r\n' + body)
            if not message.is_multipart():
                return self.reply(400, {'error': 'the multipart body cannot be read'})
            for part in message.iter_parts():
                filename = part.get_filename()
                if filename is None:
                    continue
                kept.append(keep(path, part.get_param('name', header='content-disposition'), filename,
                                 part.get_content_type(), part.get_payload(decode=True) or b''))
            if not kept:
                return self.reply(400, {'error': 'the form holds no file'})
        else:
            kept.append(keep(path, None, unquote(path.rsplit('/', 1)[-1]) or 'upload', content_type, body))
        self.reply(201, kept)


server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
print('LISTENING %d' % server.server_address[1], flush=True)
sys.stderr.write('upload_server: keeping files in %s\n' % folder)
try:
    server.serve_forever()
except KeyboardInterrupt:
    pass
