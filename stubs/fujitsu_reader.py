#!/usr/bin/env python3
"""Stand-in for the Fujitsu smartcard reader and the card in it, behind the reader's COM component
(FJSmartCard.CCDAReader, whose managed stand-in is stubs/FJSmartCard.cs; the line protocol is described
at the top of that file). Start it with

  python3 stubs/fujitsu_reader.py [--port 0] [--card CARD.json]

and start the Device Manager with TORRADOR_FJSMARTCARD_READER=127.0.0.1:<port>. It listens on 127.0.0.1
(--port 0, the default, picks a free port) and prints "LISTENING <port>" on stdout before anything else.

A card is a JSON object of data items, item name -> text, e.g.
  {"PIN": "1234", "SMARTCARDID": "6338001234", "CARDNO": "0042", "SURNAME": "Smith",
   "FORENAME": "Ann", "DATE OF BIRTH": "25/12/1980", "POSTCODE": "AB1 2CD"}
"PIN" is the card's PIN and is not readable as an item. --card puts a card in the reader at start; on
standard input, one command a line:

  INSERT <card.json>     puts that card in the reader (replacing any other); prints "INSERTED <SMARTCARDID>"
  REMOVE                 takes the card out; prints "REMOVED"

Answers come from the card in the reader: PIN checks the PIN and unlocks the card's items for that
connection ("PIN OK" / "PIN WRONG" is printed); GET SMARTCARDID needs no PIN, every other item does; an
item the card does not hold reads as "". With no card in the reader every request fails. Each request is
printed as "READ <item>" / "REFUSED <item> <reason>". Other diagnostics go to stderr. The end of standard
input does not stop the reader; Ctrl-C or SIGTERM does.
"""
import argparse, json, sys, threading
from urllib.parse import quote, unquote
from standin_server import log, say, serve_forever

p = argparse.ArgumentParser(description='Stand-in for the Fujitsu smartcard reader (see the module docstring).')
p.add_argument('--port', type=int, default=0)
p.add_argument('--card', default=None)
args = p.parse_args()

card = None          # the card in the reader: dict item -> text, or None


def load(path):
    with open(path, encoding='utf-8') as f:
        data = json.load(f)
    if not isinstance(data, dict):
        raise ValueError('a card is a JSON object of item name -> text')
    return {str(k): '' if v is None else str(v) for k, v in data.items()}


def enc(text):
    return quote(text, safe='')


def serve(sock, peer):
    unlocked_card = None     # the card whose PIN was presented on this connection
    f = sock.makefile('rwb')
    try:
        for raw in f:
            line = raw.decode('utf-8', 'replace').rstrip('\r\n')
            verb, _, arg = line.partition(' ')
            arg = unquote(arg)
            current = card
            if verb == 'PIN':
                if current is None:
                    answer = 'ERR ' + enc('No card in the reader')
                elif arg != current.get('PIN', ''):
                    say('PIN WRONG')
                    answer = 'ERR ' + enc('Incorrect PIN')
                else:
                    say('PIN OK')
                    unlocked_card = current
                    answer = 'OK'
            elif verb == 'GET':
                if current is None:
                    reason = 'No card in the reader'
                elif arg == 'PIN':
                    reason = 'The PIN cannot be read'
                elif arg != 'SMARTCARDID' and unlocked_card is not current:
                    reason = 'PIN not presented'
                else:
                    reason = None
                if reason:
                    say('REFUSED %s %s' % (arg, reason))
                    answer = 'ERR ' + enc(reason)
                else:
                    say('READ %s' % arg)
                    answer = 'OK ' + enc(current.get(arg, ''))
            else:
                answer = 'ERR ' + enc('Unknown request ' + verb)
            f.write((answer + '\n').encode('utf-8'))
            f.flush()
    except OSError:
        pass
    finally:
        try:
            sock.close()
        except OSError:
            pass
        log('%s: disconnected' % (peer,))


def read_stdin():
    global card
    for raw in sys.stdin:
        parts = raw.split(None, 1)
        if not parts:
            continue
        word = parts[0].upper()
        if word == 'INSERT' and len(parts) == 2:
            try:
                card = load(parts[1].strip())
                say('INSERTED %s' % card.get('SMARTCARDID', ''))
            except (OSError, ValueError) as e:
                log('cannot insert %s: %s' % (parts[1].strip(), e))
        elif word == 'REMOVE':
            card = None
            say('REMOVED')
        else:
            log('? expected: INSERT <card.json> | REMOVE')


def main():
    global card
    if args.card:
        card = load(args.card)
    serve_forever(args.port, read_stdin, lambda sock, peer: threading.Thread(target=serve, args=(sock, peer), daemon=True).start())


if __name__ == '__main__':
    main()
