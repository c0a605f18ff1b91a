# Stand-in for SQL Server: speaks enough TDS to SqlClient and runs each batch on SQLite.
# python3 stubs/sqlserver.py PORT LOGIN PASSWORD
import socketserver, sqlite3, sys
from struct import pack, unpack_from

PROPERTIES = {'Edition': 'Stand-in', 'ProductVersion': '1.0', 'ProductLevel': 'RTM', 'EngineEdition': 2}
LOGINACK = b'\xad\x0a\0\x01\x74\0\0\x04\0\x01\0\0\0'  # interface 1, TDS 7.4, no program name, version 1

def varchar(text, size='B', unit=1):
    return pack('<' + size, len(text) * unit) + text.encode('utf-16le')

def done(status, count=0):
    return pack('<BHHQ', 0xFD, status, 0, count)

def error(number, message, severity):
    body = pack('<iBB', number, 1, severity) + varchar(message, 'H') + bytes(6)
    return pack('<BH', 0xAA, len(body)) + body + done(2)

def field(payload, at):
    offset, length = unpack_from('<HH', payload, at)
    return payload[offset:offset + 2 * length]

class Session(socketserver.StreamRequestHandler):
    def handle(self):
        payload = b''
        while header := self.rfile.read(8):
            payload += self.rfile.read(int.from_bytes(header[2:4], 'big') - 8)
            if header[1] & 1:
                if header[0] == 0x12:
                    self.send(b'\0\0\x0b\0\x06\x01\0\x11\0\x01\xff' + bytes(6) + b'\x02')
                elif header[0] == 0x10:
                    password = bytes((b ^ 0xA5) >> 4 | (b ^ 0xA5) << 4 & 0xF0 for b in field(payload, 44))
                    if [field(payload, 40), password] != [a.encode('utf-16le') for a in sys.argv[2:]]:
                        return self.send(error(18456, 'Login failed.', 14))
                    self.database = sqlite3.connect(':memory:', isolation_level=None)
                    self.database.execute('attach ? as sims', (field(payload, 68).decode('utf-16le') + '.db',))
                    self.database.create_function('serverproperty', 1, PROPERTIES.get)
                    self.send(LOGINACK + done(0))
                elif header[0] == 0x01:
                    self.send(self.batch(payload[int.from_bytes(payload[:4], 'little'):].decode('utf-16le')))
                payload = b''

    def send(self, data):
        for start in range(0, len(data), 4088):
            part = data[start:start + 4088]
            self.wfile.write(pack('>BBHHBB', 4, start + 4088 >= len(data), len(part) + 8, 0, 1, 0) + part)

    def batch(self, sql):
        reply = b''
        try:
            for cursor in map(self.database.execute, sql.split(';')):
                if cursor.description:
                    rows = cursor.fetchall()
                    reply += pack('<BH', 0x81, len(cursor.description)) + b''.join(
                        bytes(4) + b'\1\0\xe7\x40\x1f\x09\x04\xd0\0\x34' + varchar(c[0]) for c in cursor.description)
                    for row in rows:
                        reply += b'\xd1' + b''.join(b'\xff\xff' if v is None else varchar(str(v), 'H', 2) for v in row)
                    reply += done(0x11, len(rows))
        except sqlite3.Error as e:
            return reply + error(2627 if 'UNIQUE constraint' in str(e) else 50000, str(e), 16)
        return reply + done(0)

server = socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Session)
print('SQL Server stand-in listening on 127.0.0.1,%d' % server.server_address[1], flush=True)
server.serve_forever()
