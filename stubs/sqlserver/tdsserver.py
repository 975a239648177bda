#!/usr/bin/env python3
"""A plain stand-in for Microsoft SQL Server, so that MicroDal's SqlClientResource can run where no
SQL Server can. It is not SQL Server: it speaks the part of TDS 7.4 that Mono's
System.Data.SqlClient sends for MicroDal (PRELOGIN without encryption, LOGIN7, SQL batches, RPC
sp_executesql and procedures by name, transaction manager requests) and runs each statement as
SQLite SQL on one SQLite database that all its connections share while it runs. T-SQL is only
translated where MicroDal needs it: IDENTITY columns, @@IDENTITY and CREATE PROCEDURE.

    python3 stubs/sqlserver/tdsserver.py --port 14331
"""
import argparse
import decimal
import os
import re
import signal
import socketserver
import sqlite3
import struct
import sys
import tempfile
import threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
CURCMD = {"SELECT": 0xC1, "INSERT": 0xC3, "DELETE": 0xC4, "UPDATE": 0xC5}

# SQL Server type names as declared in a table, CAST or procedure, by the family sent back
FAMILIES = {
    "int": "int", "integer": "int", "bigint": "bigint", "smallint": "smallint", "tinyint": "tinyint",
    "bit": "bit", "float": "float", "real": "real",
    "decimal": "decimal", "numeric": "decimal", "money": "decimal", "smallmoney": "decimal",
    "nvarchar": "nvarchar", "varchar": "nvarchar", "nchar": "nvarchar", "char": "nvarchar",
    "ntext": "nvarchar", "text": "nvarchar", "varbinary": "varbinary", "binary": "varbinary",
}
INT_SIZES = {"tinyint": 1, "smallint": 2, "int": 4, "bigint": 8}

PROCEDURES = {}  # procedure name -> statement, shared by all connections
PROCEDURES_LOCK = threading.Lock()


class Declared(object):
    """A value read from a column with a declared type, as SQLite stored it"""

    def __init__(self, type_name, raw):
        self.type_name = type_name
        self.raw = raw


for _name in FAMILIES:
    sqlite3.register_converter(_name, lambda raw, name=_name: Declared(name, raw))


class RequestError(Exception):
    pass


# ---- token writers ----

def b_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<B", len(data) // 2) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def envchange(kind, new, old=b"\x00"):
    body = bytes([kind]) + new + old
    return b"\xe3" + struct.pack("<H", len(body)) + body


def done(token=DONE, status=0, curcmd=0, count=0):
    return struct.pack("<BHHQ", token, status, curcmd, count)


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + us_varchar(message) + b_varchar("tdsserver") + b_varchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(body)) + body


def type_info(family, scale):
    if family in INT_SIZES:
        return bytes([0x26, INT_SIZES[family]])
    if family == "bit":
        return bytes([0x68, 1])
    if family in ("float", "real"):
        return bytes([0x6D, 8 if family == "float" else 4])
    if family == "decimal":
        return bytes([0x6A, 17, 38, scale])
    if family == "varbinary":
        return b"\xa5" + struct.pack("<H", 8000)
    return b"\xe7" + struct.pack("<H", 8000) + COLLATION


def to_decimal(value):
    if isinstance(value, bytes):
        value = value.decode()
    return decimal.Decimal(repr(value) if isinstance(value, float) else value)


def convert(value, family):
    """The Python value of a SQLite cell as the column's SQL Server type"""
    if value is None:
        return None
    raw = value.raw if isinstance(value, Declared) else value
    if family in INT_SIZES or family == "bit":
        return int(to_decimal(raw))
    if family in ("float", "real"):
        return float(raw)
    if family == "decimal":
        return to_decimal(raw)
    if family == "varbinary":
        return bytes(raw) if isinstance(raw, bytes) else str(raw).encode()
    return raw.decode() if isinstance(raw, bytes) else str(raw)


def row_value(value, family, scale):
    if family in INT_SIZES:
        size = INT_SIZES[family]
        return b"\x00" if value is None else bytes([size]) + value.to_bytes(size, "little", signed=size > 1)
    if family == "bit":
        return b"\x00" if value is None else bytes([1, 1 if value else 0])
    if family in ("float", "real"):
        return b"\x00" if value is None else (b"\x08" + struct.pack("<d", value) if family == "float" else b"\x04" + struct.pack("<f", value))
    if family == "decimal":
        if value is None:
            return b"\x00"
        scaled = int(value.scaleb(scale).to_integral_value())
        return bytes([17, 1 if scaled >= 0 else 0]) + abs(scaled).to_bytes(16, "little")
    if value is None:
        return b"\xff\xff"
    data = value if family == "varbinary" else value.encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


# ---- result types ----

FROM = re.compile(r"(?<![\w@])FROM\b", re.I)
ALIAS = r"(?:\s+(?:AS\s+)?\w+)?\s*$"
CAST = re.compile(r"^CAST\s*\(.*\s+AS\s+(\w+)\s*(?:\(\s*\d+\s*(?:,\s*(\d+)\s*)?\))?\s*\)" + ALIAS, re.I | re.S)
COUNT = re.compile(r"^COUNT\s*\(.*\)" + ALIAS, re.I | re.S)
IDENTITY = re.compile(r"^@@IDENTITY" + ALIAS, re.I)
CREATE_TABLE = re.compile(r"\s*CREATE\s+TABLE\s+([\w.]+)", re.I)
IDENTITY_COLUMN = re.compile(r"(\w+)\s+(\w+(?:\s*\([\d\s,]*\))?)\s+IDENTITY\b(?:\s*\(\s*\d+\s*,\s*\d+\s*\))?([^,()]*)", re.I)


def select_list(sql):
    """The top-level items of a SELECT's column list"""
    match = re.match(r"\s*SELECT\s+(?:DISTINCT\s+)?", sql, re.I)
    if not match:
        return []
    items, depth, quote, start = [], 0, None, match.end()
    i = start
    while i < len(sql):
        c = sql[i]
        if quote:
            quote = None if c == quote else quote
        elif c in "'\"[":
            quote = "]" if c == "[" else c
        elif c == "(":
            depth += 1
        elif c == ")":
            depth -= 1
        elif depth == 0 and c == ",":
            items.append(sql[start:i])
            start = i + 1
        elif depth == 0 and FROM.match(sql, i):
            break
        i += 1
    items.append(sql[start:i])
    return [item.strip() for item in items]


def hint(item):
    """The SQL Server type, with a scale, that an item of a select list gives, or None"""
    cast = CAST.match(item)
    if cast:
        return FAMILIES.get(cast.group(1).lower()), int(cast.group(2) or 0)
    if COUNT.match(item):
        return "int", 0
    if IDENTITY.match(item):
        return "decimal", 0
    return None


def column_types(sql, count, rows):
    items = select_list(sql)
    hints = [hint(item) for item in items] if len(items) == count else [None] * count
    types = []
    for i in range(count):
        if hints[i] and hints[i][0]:
            types.append(hints[i])
            continue
        values = [row[i] for row in rows if row[i] is not None]
        declared = [v.type_name for v in values if isinstance(v, Declared)]
        if declared:
            family = FAMILIES[declared[0]]
        elif values and all(isinstance(v, int) for v in values):
            family = "int" if all(-2 ** 31 <= v < 2 ** 31 for v in values) else "bigint"
        elif values and all(isinstance(v, (int, float)) for v in values):
            family = "float"
        elif values and all(isinstance(v, bytes) for v in values):
            family = "varbinary"
        else:
            family = "nvarchar"
        scale = 0
        if family == "decimal":
            scale = max([-convert(v, family).as_tuple().exponent for v in values] + [0])
        types.append((family, scale))
    return types


# ---- request readers ----

class Reader(object):
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def b_varchar(self):
        return self.take(2 * self.unpack("<B")).decode("utf-16-le")

    def typed_value(self):
        """A parameter's TYPE_INFO and value, as a value SQLite binds"""
        kind = self.unpack("<B")
        if kind in (0x26, 0x68, 0x6D):  # INTN, BITN, FLTN
            self.take(1)
            size = self.unpack("<B")
            data = self.take(size)
            if size == 0:
                return None
            if kind == 0x6D:
                return struct.unpack("<d" if size == 8 else "<f", data)[0]
            return int.from_bytes(data, "little", signed=size > 1)
        if kind in (0x6A, 0x6C):  # DECIMALN, NUMERICN
            self.take(2)
            scale = self.unpack("<B")
            size = self.unpack("<B")
            if size == 0:
                return None
            sign = self.unpack("<B")
            value = decimal.Decimal(int.from_bytes(self.take(size - 1), "little")).scaleb(-scale)
            value = value if sign else -value
            return int(value) if value == value.to_integral_value() else float(value)
        if kind in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):  # N/VARCHAR, N/CHAR, VAR/BINARY
            self.take(2)
            if kind not in (0xA5, 0xAD):
                self.take(5)
            size = self.unpack("<H")
            if size == 0xFFFF:
                return None
            data = self.take(size)
            if kind in (0xA5, 0xAD):
                return data
            return data.decode("utf-16-le" if kind in (0xE7, 0xEF) else "cp1252")
        raise RequestError("The stand-in does not take parameters of TDS type 0x%02X." % kind)


def skip_all_headers(payload):
    return payload[struct.unpack("<I", payload[:4])[0]:]


# ---- a connection ----

class Connection(socketserver.StreamRequestHandler):
    def setup(self):
        socketserver.StreamRequestHandler.setup(self)
        self.packet_size = 4096
        self.db = sqlite3.connect(self.server.database, timeout=30, isolation_level=None,
                                  detect_types=sqlite3.PARSE_DECLTYPES, check_same_thread=False)
        self.transaction = 0

    def finish(self):
        self.db.close()
        socketserver.StreamRequestHandler.finish(self)

    def read_message(self):
        payload = b""
        while True:
            header = self.rfile.read(8)
            if len(header) < 8:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.rfile.read(length - 8)
            if status & 0x01:
                return kind, payload

    def send(self, payload):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            self.wfile.write(struct.pack(">BBHHBB", 4, 1 if last else 0, len(chunk) + 8, 0, (i + 1) % 256, 0) + chunk)
        self.wfile.flush()

    def handle(self):
        while True:
            kind, payload = self.read_message()
            if kind is None:
                return
            if kind == 18:
                self.send(self.prelogin())
            elif kind == 16:
                self.send(self.login(payload))
            elif kind == 6:
                self.send(done(status=DONE_ATTN))
            else:
                try:
                    self.send(self.answer(kind, skip_all_headers(payload)))
                except Exception as e:  # sent back as SQL Server sends its errors
                    token = DONE if kind != 3 else DONEPROC
                    self.send(error(str(e)) + done(token, DONE_ERROR))

    def prelogin(self):
        options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset, head, body = 5 * len(options) + 1, b"", b""
        for token, data in options:
            head += struct.pack(">BHH", token, offset + len(body), len(data))
            body += data
        return head + b"\xff" + body

    def login(self, payload):
        requested = struct.unpack("<I", payload[8:12])[0]
        offset, length = struct.unpack("<HH", payload[68:72])
        database = payload[offset:offset + 2 * length].decode("utf-16-le") or "master"
        ack = b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("MicroDal TDS stand-in") + bytes([16, 0, 0, 0])
        out = envchange(1, b_varchar(database), b_varchar("master"))
        out += envchange(7, bytes([5]) + COLLATION)
        out += b"\xad" + struct.pack("<H", len(ack)) + ack
        out += envchange(4, b_varchar(str(requested)), b_varchar(str(self.packet_size)))
        self.packet_size = requested
        return out + done()

    def answer(self, kind, data):
        if kind == 1:
            return self.batch(data.decode("utf-16-le"))
        if kind == 3:
            return self.rpc(Reader(data))
        if kind == 14:
            return self.transaction_request(Reader(data))
        raise RequestError("The stand-in does not take TDS packets of type %d." % kind)

    def transaction_request(self, reader):
        request = reader.unpack("<H")
        if request == 5:
            self.db.execute("BEGIN")
            self.transaction += 1
            return envchange(8, b"\x08" + struct.pack("<q", self.transaction)) + done()
        if request in (7, 8):
            self.db.execute("COMMIT" if request == 7 else "ROLLBACK")
            return envchange(9 if request == 7 else 10, b"\x00", b"\x08" + struct.pack("<q", self.transaction)) + done()
        raise RequestError("The stand-in does not take transaction requests of type %d." % request)

    def batch(self, sql):
        procedure = re.match(r"\s*CREATE\s+PROC(?:EDURE)?\s+(?:dbo\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", sql, re.I | re.S)
        if procedure:
            with PROCEDURES_LOCK:
                PROCEDURES[procedure.group(1).lower()] = procedure.group(3)
            return done()
        statements = [s for s in split_statements(sql) if s.strip()]
        out = b""
        for i, statement in enumerate(statements):
            out += self.run(statement, {}, DONE, DONE_MORE if i < len(statements) - 1 else 0)
        return out or done()

    def rpc(self, reader):
        length = reader.unpack("<H")
        name = {10: "sp_executesql"}.get(reader.unpack("<H")) if length == 0xFFFF else reader.take(2 * length).decode("utf-16-le")
        reader.take(2)
        params = []
        while reader.pos < len(reader.data):
            param_name = reader.b_varchar()
            reader.take(1)
            params.append((param_name, reader.typed_value()))
        if name == "sp_executesql":
            sql, values = params[0][1], params[2:]
        else:
            with PROCEDURES_LOCK:
                sql = PROCEDURES.get(re.sub(r"^(dbo\.)?\[?(\w+)\]?$", r"\2", name or "").lower())
            if sql is None:
                raise RequestError("Could not find stored procedure '%s'." % name)
            values = params
        bound = dict((param_name.lstrip("@"), value) for param_name, value in values)
        return self.run(sql, bound, DONEINPROC, DONE_MORE) + b"\x79" + struct.pack("<i", 0) + done(DONEPROC)

    def run(self, sql, params, token, more):
        translated = IDENTITY_COLUMN.sub(lambda m: "%s %s%s" % (m.group(1), m.group(2), re.sub(r"NOT\s+NULL", "", m.group(3), flags=re.I)),
                                         re.sub(r"@@IDENTITY", "last_insert_rowid()", sql, flags=re.I))
        cursor = self.db.execute(translated, params)
        table = CREATE_TABLE.match(sql)
        identity = table and IDENTITY_COLUMN.search(sql)
        if identity:
            # The IDENTITY column keeps its declared type, and takes the row's id when an insert leaves it NULL
            self.db.execute("CREATE TRIGGER {0}_identity AFTER INSERT ON {0} WHEN new.{1} IS NULL BEGIN "
                            "UPDATE {0} SET {1} = new.rowid WHERE rowid = new.rowid; END".format(table.group(1), identity.group(1)))
        if cursor.description is None:
            curcmd = CURCMD.get((sql.split(None, 1) or [""])[0].upper())
            return done(token, more | (DONE_COUNT if curcmd else 0), curcmd or 0, max(cursor.rowcount, 0))
        rows = cursor.fetchall()
        names = [d[0] for d in cursor.description]
        types = column_types(sql, len(names), rows)
        out = b"\x81" + struct.pack("<H", len(names))
        for name, (family, scale) in zip(names, types):
            out += struct.pack("<IH", 0, 1) + type_info(family, scale) + b_varchar(name)
        for row in rows:
            out += b"\xd1" + b"".join(row_value(convert(v, f), f, s) for v, (f, s) in zip(row, types))
        return out + done(token, more | DONE_COUNT, CURCMD["SELECT"], len(rows))


def split_statements(sql):
    """Splits a batch at the semicolons outside quotes"""
    statements, start, quote = [], 0, None
    for i, c in enumerate(sql):
        if quote:
            quote = None if c == quote else quote
        elif c in "'\"":
            quote = c
        elif c == ";":
            statements.append(sql[start:i])
            start = i + 1
    return statements + [sql[start:]]


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description="A plain SQL Server stand-in over SQLite")
    parser.add_argument("--port", type=int, required=True)
    args = parser.parse_args()
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    with tempfile.TemporaryDirectory() as folder:
        server = Server(("127.0.0.1", args.port), Connection)
        server.database = os.path.join(folder, "tdsserver.db")
        try:
            server.serve_forever()
        finally:
            server.server_close()


if __name__ == "__main__":
    main()
