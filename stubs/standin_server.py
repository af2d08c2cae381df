"""What the loopback TCP stand-ins in stubs/ share (fujitsu_reader, ievo_reader, paxton_server,
pelnorex_server): lines for the test on stdout, notes on stderr, and the server loop that takes
connections on 127.0.0.1 while commands come in on stdin. Not a stand-in itself.
"""
import signal, socket, sys, threading

out_lock = threading.Lock()


def say(text):
    with out_lock:
        sys.stdout.write(text + '\n')
        sys.stdout.flush()


def log(text):
    with out_lock:
        sys.stderr.write(text + '\n')
        sys.stderr.flush()


def serve_forever(port, read_stdin, accept):
    """Listens on port (0: a free one), says LISTENING <port>, reads stdin on a thread of its own,
    and hands each connection to accept(sock, 'host:port') until SIGTERM or Ctrl-C."""
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    srv = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(('127.0.0.1', port))
    srv.listen(16)
    say('LISTENING %d' % srv.getsockname()[1])
    threading.Thread(target=read_stdin, daemon=True).start()
    try:
        while True:
            sock, peer = srv.accept()
            accept(sock, '%s:%d' % peer)
    except KeyboardInterrupt:
        pass
    finally:
        srv.close()
