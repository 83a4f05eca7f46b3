#!/usr/bin/env python3
# Stand-in for the exchange's public SOAP web service (TsePublicV2), for this machine only: it answers
# BestLimitOneIns on 127.0.0.1:8080 with the best-limit rows of tse.sql beside it, as a DataSet.
import http.server, os, sqlite3, xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

COLUMNS = ['number', 'ZOrdMeDem', 'QTitMeDem', 'PMeDem', 'ZOrdMeOf', 'QTitMeOf', 'PMeOf']
db = sqlite3.connect(':memory:')
db.executescript(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'tse.sql'), encoding='utf-8').read())


def dataset(rows):
    schema = ''.join('<xs:element name="%s" type="xs:long" minOccurs="0" />' % name for name in COLUMNS)
    body = ''.join('<TseBestLimits diffgr:id="TseBestLimits%d" msdata:rowOrder="%d">%s</TseBestLimits>'
                   % (i + 1, i, ''.join('<%s>%s</%s>' % (name, escape(str(value)), name) for name, value in zip(COLUMNS, row)))
                   for i, row in enumerate(rows))
    return ('<xs:schema id="NewDataSet" xmlns="" xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns:msdata="urn:schemas-microsoft-com:xml-msdata">'
            '<xs:element name="NewDataSet" msdata:IsDataSet="true"><xs:complexType><xs:choice minOccurs="0" maxOccurs="unbounded">'
            '<xs:element name="TseBestLimits"><xs:complexType><xs:sequence>' + schema + '</xs:sequence></xs:complexType></xs:element>'
            '</xs:choice></xs:complexType></xs:element></xs:schema>'
            '<diffgr:diffgram xmlns:msdata="urn:schemas-microsoft-com:xml-msdata" xmlns:diffgr="urn:schemas-microsoft-com:xml-diffgram-v1">'
            '<NewDataSet xmlns="">' + body + '</NewDataSet></diffgr:diffgram>')


class Handler(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        request = ET.fromstring(self.rfile.read(int(self.headers['Content-Length'])))
        inscode = next(element.text for element in request.iter() if element.tag.endswith('}InsCode'))
        rows = db.execute('select ' + ','.join(COLUMNS) + ' from bestlimits where InsCode = ? order by number', (inscode,)).fetchall()
        answer = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
                  '<BestLimitOneInsResponse xmlns="http://tsetmc.com/"><BestLimitOneInsResult>' + dataset(rows) +
                  '</BestLimitOneInsResult></BestLimitOneInsResponse></soap:Body></soap:Envelope>').encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


if __name__ == '__main__':
    http.server.HTTPServer(('127.0.0.1', 8080), Handler).serve_forever()
