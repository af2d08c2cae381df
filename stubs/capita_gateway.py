#!/usr/bin/env python3
"""Stand-in for the Capita SmartGateway web service (CardPayments.asmx, SOAP 1.1) that the
Device Manager's Capita driver reaches through 005's legacy integration server
(LegacyIntegrationServerImp -> CapitaClient -> CardPayments proxy).

  python3 stubs/capita_gateway.py --port 25400 --site 1001 [--site ...] \
      [--decline-amount 5.00 ...] [--cancel-amount 6.66 ...]

Prints "LISTENING <port>" once it listens (--port 0 picks a free port); point the device's
SmartGatewayServiceUrl at http://127.0.0.1:<port>/ (the driver appends CardPayments.asmx?WSDL).

Operations (SOAPAction http://SmartGateway/<name>, parameters carry XML documents as text):
  StatusCheck(statusCheckXml): <smartGatewayStatusRequest> -> <smartGatewayStatusResponse>
      <componentHealth> with systemOpen, smartServer, smartClientStatus, ...: systemOpen is
      "SITE UNKNOWN" for a siteId not given with --site, smartClientStatus "NOT CONFIGURED" when
      the request names no smart client address; otherwise "OK".
  ExtendedPayment(extendedRequestXml): <smartGatewayTranReq> -> <smartGatewayTranRes> with
      header uniqueTranId / statusCode / statusCodeDescription and payments/payment/authDetail
      (responseCode, authCode, amountInMinorUnits, cardType, merchantNumber, message,
      cardLastFourDigits). The amount is in pence, negative for a refund. statusCode 0 with
      responseCode "00" approves; an amount given with --decline-amount gets responseCode "05";
      one given with --cancel-amount gets statusCode 102 (cancelled on the pinpad); an unknown
      site gets statusCode 3, a uniqueTranId already used gets statusCode 2.
Anything else is answered with a SOAP fault.
"""
import argparse, itertools, sys
from decimal import Decimal
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.etree import ElementTree as ET
from xml.sax.saxutils import escape

p = argparse.ArgumentParser(description='Capita SmartGateway stand-in')
p.add_argument('--port', type=int, default=25400)
p.add_argument('--site', action='append', default=[])
p.add_argument('--decline-amount', action='append', default=[])
p.add_argument('--cancel-amount', action='append', default=[])
args = p.parse_args()

DECLINE = {Decimal(a) for a in args.decline_amount}
CANCEL = {Decimal(a) for a in args.cancel_amount}
used_ids = set()
sequence = itertools.count(1)
SOAP = 'http://schemas.xmlsoap.org/soap/envelope/'


def log(*a):
    print('capita:', *a, file=sys.stderr, flush=True)


def text(root, name):
    """Text of the first element with this local name anywhere under root ('' when absent)."""
    for el in root.iter():
        if el.tag.split('}')[-1] == name:
            return (el.text or '').strip()
    return ''


def status_check(doc):
    site, client = text(doc, 'siteId'), text(doc, 'smartClientIpAddress')
    health = {'systemOpen': 'OK' if site in args.site else 'SITE UNKNOWN', 'smartServer': 'OK',
              'smartClientStatus': 'OK' if client else 'NOT CONFIGURED', 'supportedPEM': '0,1,2',
              'supportedPEMDescription': 'CHIP,CNP,CONTACTLESS', 'smartNSStatus': 'OK', 'deviceStatus': 'OK',
              'printerStatus': 'OK'}
    return '<smartGatewayStatusResponse><componentHealth>%s</componentHealth></smartGatewayStatusResponse>' % \
        ''.join('<%s>%s</%s>' % (k, escape(v), k) for k, v in health.items())


def payment(doc):
    tran_id, site = text(doc, 'uniqueTranId'), text(doc, 'siteId')
    pence = int(text(doc, 'amountInMinorUnits') or '0')
    amount = abs(Decimal(pence)) / 100
    seq = next(sequence)
    auth = {'responseCode': '', 'authCode': '', 'amountInMinorUnits': str(pence), 'cardType': 'VISA DEBIT',
            'merchantNumber': '21234567', 'message': '', 'cardLastFourDigits': '%04d' % (119 + seq)}
    if site not in args.site:
        status, description = '3', 'Unknown site ' + site
    elif tran_id in used_ids:
        status, description = '2', 'Duplicate uniqueTranId ' + tran_id
    elif amount in CANCEL:
        status, description = '102', 'Transaction cancelled at the pinpad'
    else:
        status, description = '0', 'Success'
        declined = amount in DECLINE
        auth.update(responseCode='05' if declined else '00', authCode='' if declined else '%06d' % (400000 + seq),
                    message='DECLINED' if declined else ('REFUND ACCEPTED' if pence < 0 else 'AUTH CODE %06d' % (400000 + seq)))
    used_ids.add(tran_id)
    detail = ''.join('<%s>%s</%s>' % (k, escape(v), k) for k, v in auth.items())
    return ('<smartGatewayTranRes><header><uniqueTranId>%s</uniqueTranId><statusCode>%s</statusCode>'
            '<statusCodeDescription>%s</statusCodeDescription></header><payments><payment><authDetail>%s'
            '</authDetail></payment></payments></smartGatewayTranRes>') % (escape(tran_id), status, escape(description), detail)


OPERATIONS = {'StatusCheck': ('statusCheckXml', status_check), 'ExtendedPayment': ('extendedRequestXml', payment)}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *a):
        log(fmt % a)

    def answer(self, status, body):
        data = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s'
                '</soap:Body></soap:Envelope>' % (SOAP, body)).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        name = self.headers.get('SOAPAction', '').strip('"').rsplit('/', 1)[-1]
        try:
            parameter, operation = OPERATIONS[name]
            inner = ET.fromstring(text(ET.fromstring(body), parameter))
        except (KeyError, ET.ParseError) as e:
            return self.answer(500, '<soap:Fault><faultcode>soap:Client</faultcode><faultstring>%s</faultstring></soap:Fault>'
                               % escape('Bad request for %s: %s' % (name, e)))
        log(name, '<', ET.tostring(inner, encoding='unicode'))
        result = operation(inner)
        log(name, '>', result)
        self.answer(200, '<%sResponse xmlns="http://SmartGateway"><%sResult>%s</%sResult></%sResponse>'
                    % (name, name, escape(result), name, name))


server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
print('LISTENING %d' % server.server_address[1], flush=True)
server.serve_forever()
