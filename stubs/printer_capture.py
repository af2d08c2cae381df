#!/usr/bin/env python3
"""Stand-in for the till's printers on their raw network port (as a receipt or card printer takes
jobs on port 9100): listens on 127.0.0.1 for each NAME=PORT given, and writes every job CUPS sends
there (one connection = one job, the bytes unchanged) to DIR/NAME-<n>.<ext>, the extension after
what the job holds (.pdf, .ps, else .bin). Prints "JOB <file> <bytes>" for each job.

The CUPS queues that send here are made by stubs/printers.sh.

    python3 stubs/printer_capture.py --dir /tmp/printers Receipt=9100 ReceiptImage=9101 Card=9102
"""
import argparse
import os
import socket
import sys
import threading

_lock = threading.Lock()
_counts = {}


def extension(data):
    if data.startswith(b'%PDF-'):
        return 'pdf'
    if data.startswith(b'%!PS'):
        return 'ps'
    return 'bin'


def keep(directory, name, data):
    with _lock:
        _counts[name] = _counts.get(name, 0) + 1
        path = os.path.join(directory, '%s-%d.%s' % (name, _counts[name], extension(data)))
        with open(path, 'wb') as f:
            f.write(data)
        print('JOB %s %d' % (path, len(data)), flush=True)


def serve(directory, name, port):
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', port))
    server.listen(5)
    with _lock:
        print('LISTENING %s %d' % (name, server.getsockname()[1]), flush=True)
    while True:
        conn, _ = server.accept()
        with conn:
            chunks = []
            while True:
                chunk = conn.recv(65536)
                if not chunk:
                    break
                chunks.append(chunk)
        data = b''.join(chunks)
        if data:
            keep(directory, name, data)


def main():
    parser = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    parser.add_argument('--dir', default='/tmp/printers')
    parser.add_argument('printers', nargs='+', metavar='NAME=PORT')
    args = parser.parse_args()
    os.makedirs(args.dir, exist_ok=True)
    threads = []
    for item in args.printers:
        name, _, port = item.partition('=')
        thread = threading.Thread(target=serve, args=(args.dir, name, int(port)), daemon=True)
        thread.start()
        threads.append(thread)
    try:
        for thread in threads:
            thread.join()
    except KeyboardInterrupt:
        sys.exit(0)


if __name__ == '__main__':
    main()
