#!/usr/bin/env python3
# Stand-in for the market database (Microsoft SQL Server), for this machine only: a small TDS 7.4
# server on 127.0.0.1:1433 that runs each query in SQLite over the data of tse.sql beside it.
# Any login is taken; every column is answered as nvarchar.
import os, re, socketserver, sqlite3, struct, threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
db = sqlite3.connect(':memory:', check_same_thread=False)
db.executescript(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'tse.sql'), encoding='utf-8').read())
lock = threading.Lock()


def bvarchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def usvarchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def done(token, status, rows=0):
    return bytes([token]) + struct.pack('<HHQ', status, 0xC1, rows)


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def query(sql, params):
    # T-SQL's leading "top N" becomes SQLite's trailing "limit N"
    top = re.match(r'\s*select\s+top\s+(\d+)\s+(.*)$', sql, re.I | re.S)
    if top:
        sql = 'select ' + top.group(2) + ' limit ' + top.group(1)
    try:
        with lock:
            cursor = db.execute(sql, params)
            names, rows = [column[0] for column in cursor.description], cursor.fetchall()
    except sqlite3.Error as error:
        message = str(error)
        body = struct.pack('<iBB', 50000, 1, 16) + usvarchar(message) + bvarchar('stub') + bvarchar('') + struct.pack('<i', 1)
        return b'\xaa' + struct.pack('<H', len(body)) + body, 0x02, 0
    out = b'\x81' + struct.pack('<H', len(names))
    for name in names:
        out += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + COLLATION + bvarchar(name)
    for row in rows:
        out += b'\xd1'
        for value in row:
            data = None if value is None else str(value).encode('utf-16-le')
            out += struct.pack('<H', 0xFFFF) if data is None else struct.pack('<H', len(data)) + data
    return out, 0x10, len(rows)


def rpc_parameters(data):
    # the RPC of sp_executesql: its parameters, each nvarchar, in the order statement, declarations, values
    pos = 2 + 2 + 2  # proc name length 0xFFFF, proc id, option flags
    values = []
    while pos < len(data):
        namelength = data[pos]
        name = data[pos + 1:pos + 1 + 2 * namelength].decode('utf-16-le')
        pos += 1 + 2 * namelength + 1
        if data[pos] != 0xE7:
            raise ValueError('only nvarchar parameters are taken')
        maxlength = struct.unpack_from('<H', data, pos + 1)[0]
        pos += 1 + 2 + 5
        if maxlength == 0xFFFF:  # nvarchar(max): chunks after a total length
            total, pos, value = struct.unpack_from('<Q', data, pos)[0], pos + 8, b''
            while total != 0xFFFFFFFFFFFFFFFF:
                chunk = struct.unpack_from('<I', data, pos)[0]
                value, pos = value + data[pos + 4:pos + 4 + chunk], pos + 4 + chunk
                if chunk == 0:
                    break
        else:
            length = struct.unpack_from('<H', data, pos)[0]
            value, pos = (None, pos + 2) if length == 0xFFFF else (data[pos + 2:pos + 2 + length], pos + 2 + length)
        values.append((name, None if value is None else value.decode('utf-16-le')))
    return values


class Handler(socketserver.BaseRequestHandler):
    def receive(self):
        kind, data, status = None, b'', 0
        while not status & 1:
            header = self.exact(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            data += self.exact(length - 8)
        return kind, data

    def exact(self, count):
        data = b''
        while len(data) < count:
            part = self.request.recv(count - len(data))
            if not part:
                return None
            data += part
        return data

    def send(self, data):
        size = 4088
        for start in range(0, max(len(data), 1), size):
            last = start + size >= len(data)
            part = data[start:start + size]
            self.request.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: version, no encryption
                self.send(b'\x00\x00\x0b\x00\x06\x01\x00\x11\x00\x01\xff' + bytes([16, 0, 0, 0, 0, 0]) + b'\x02')
            elif kind == 0x10:  # LOGIN7
                self.send(envchange(1, bvarchar('tse'), bvarchar('master'))
                          + envchange(7, bytes([5]) + COLLATION, b'\x00')
                          + b'\xad' + struct.pack('<H', 1 + 4 + 1 + 2 * 4 + 4) + b'\x01\x74\x00\x00\x04' + bvarchar('stub') + bytes([16, 0, 0, 0])
                          + done(0xFD, 0))
            elif kind == 0x01:  # SQL batch, after ALL_HEADERS
                skip = struct.unpack_from('<I', data)[0]
                out, status, rows = query(data[skip:].decode('utf-16-le'), {})
                self.send(out + done(0xFD, status, rows))
            elif kind == 0x03:  # RPC: sp_executesql
                skip = struct.unpack_from('<I', data)[0]
                parameters = rpc_parameters(data[skip:])
                values = {name.lstrip('@'): value for name, value in parameters[2:]}
                out, status, rows = query(parameters[0][1], values)
                self.send(out + done(0xFF, status, rows) + b'\x79\x00\x00\x00\x00' + done(0xFE, 0))


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


if __name__ == '__main__':
    Server(('127.0.0.1', 1433), Handler).serve_forever()
