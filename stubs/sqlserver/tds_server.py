#!/usr/bin/python3
"""Stand-in for SQL Server (not to be had on this machine).

A small TDS 7.4 server on 127.0.0.1 that lets System.Data.SqlClient talk to a MariaDB server,
which does the real work:
- PRELOGIN is answered with encryption not supported; LOGIN7 opens a MariaDB session with the
  login's own user name, password and database (a refused login gets a login-failed error).
- An RPC to a stored procedure becomes CALL, the @ parameters matched by name with the
  procedure's own; every result set, the row counts and the output parameters come back.
- sp_executesql runs its text with the @ parameters set as MariaDB user variables.
- A SQL batch runs as it is, except RESTORE DATABASE [x] FROM DISK = 'file', which re-creates
  database x from that file (a MariaDB script, run by the mariadb client).
- Transaction-manager requests begin, commit and roll back; MariaDB errors become ERROR tokens.
Strings go back as nvarchar; varchar parameters arrive in code page 936 (Chinese_PRC).
Settings: TDS_PORT (1433), MARIADB_HOST (127.0.0.1), MARIADB_PORT (3306).
"""
import datetime, decimal, os, re, socket, socketserver, struct, subprocess
import pymysql

PORT = int(os.environ.get("TDS_PORT", "1433"))
DB_HOST = os.environ.get("MARIADB_HOST", "127.0.0.1")
DB_PORT = int(os.environ.get("MARIADB_PORT", "3306"))
PACKET = 4096
# Chinese_PRC_CI_AS: LCID 0x0804, ignore case, kana and width; sort id 0.
COLLATION = struct.pack("<I", 0x0804 | (0x0D << 20)) + b"\x00"
CODEPAGE = "gbk"
# Fixed-length types: type byte -> length
FIXED = {0x30: 1, 0x34: 2, 0x38: 4, 0x7F: 8, 0x32: 1, 0x3D: 8, 0x3E: 8, 0x3B: 4, 0x3C: 8, 0x7A: 4, 0x3A: 4}
EPOCH = datetime.datetime(1900, 1, 1)


class SqlError(Exception):
    def __init__(self, number, message, klass=16):
        super().__init__(message)
        self.number, self.message, self.klass = number, message, klass


def bvarchar(s):
    data = s.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def usvarchar(s):
    data = s.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def u8(self): return self.take(1)[0]
    def u16(self): return struct.unpack("<H", self.take(2))[0]
    def u32(self): return struct.unpack("<I", self.take(4))[0]
    def bvarchar(self): return self.take(self.u8() * 2).decode("utf-16-le")

    def type_info(self):
        t = self.u8()
        info = {"type": t}
        if t in FIXED:
            info["len"] = FIXED[t]
        elif t in (0x26, 0x68, 0x6D, 0x6E, 0x6F):
            info["len"] = self.u8()
        elif t in (0x6A, 0x6C, 0x37, 0x3F):
            info["len"], info["prec"], info["scale"] = self.u8(), self.u8(), self.u8()
        elif t in (0xE7, 0xA7, 0xEF, 0xAF):
            info["len"] = self.u16()
            info["collation"] = self.take(5)
        elif t in (0xA5, 0xAD):
            info["len"] = self.u16()
        else:
            raise SqlError(50000, "stand-in: unsupported parameter type 0x%02X" % t)
        return info

    def plp(self):
        total = struct.unpack("<Q", self.take(8))[0]
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        out = b""
        while True:
            n = self.u32()
            if n == 0:
                return out
            out += self.take(n)

    def value(self, info):
        t = info["type"]
        if t in FIXED:
            raw = self.take(FIXED[t])
            return decode_fixed(t, raw)
        if t in (0xE7, 0xA7, 0xA5, 0xAD, 0xEF, 0xAF):
            if info["len"] == 0xFFFF:
                raw = self.plp()
            else:
                n = self.u16()
                raw = None if n == 0xFFFF else self.take(n)
            if raw is None:
                return None
            if t in (0xE7, 0xEF):
                return raw.decode("utf-16-le")
            if t in (0xA7, 0xAF):
                return raw.decode(CODEPAGE)
            return raw
        n = self.u8()
        if n == 0:
            return None
        raw = self.take(n)
        if t == 0x26:
            return int.from_bytes(raw, "little", signed=n > 1)
        if t == 0x68:
            return raw[0] != 0
        if t == 0x6D:
            return struct.unpack("<d" if n == 8 else "<f", raw)[0]
        if t == 0x6E:
            return decode_fixed(0x3C if n == 8 else 0x7A, raw)
        if t == 0x6F:
            return decode_fixed(0x3D if n == 8 else 0x3A, raw)
        if t in (0x6A, 0x6C):
            v = decimal.Decimal(int.from_bytes(raw[1:], "little")).scaleb(-info["scale"])
            return v if raw[0] else -v
        raise SqlError(50000, "stand-in: unsupported parameter type 0x%02X" % t)


def decode_fixed(t, raw):
    if t == 0x30: return raw[0]
    if t == 0x34: return struct.unpack("<h", raw)[0]
    if t == 0x38: return struct.unpack("<i", raw)[0]
    if t == 0x7F: return struct.unpack("<q", raw)[0]
    if t == 0x32: return raw[0] != 0
    if t == 0x3E: return struct.unpack("<d", raw)[0]
    if t == 0x3B: return struct.unpack("<f", raw)[0]
    if t == 0x3C:
        hi, lo = struct.unpack("<iI", raw)
        return decimal.Decimal((hi << 32) | lo).scaleb(-4)
    if t == 0x7A: return decimal.Decimal(struct.unpack("<i", raw)[0]).scaleb(-4)
    if t == 0x3D:
        days, ticks = struct.unpack("<iI", raw)
        return EPOCH + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
    if t == 0x3A:
        days, mins = struct.unpack("<HH", raw)
        return EPOCH + datetime.timedelta(days=days, minutes=mins)


def type_info_bytes(info):
    t = info["type"]
    if t in FIXED:
        return bytes([t])
    if t in (0x26, 0x68, 0x6D, 0x6E, 0x6F):
        return bytes([t, info["len"]])
    if t in (0x6A, 0x6C):
        return bytes([t, 17, info["prec"], info["scale"]])
    if t in (0xE7, 0xA7):
        return bytes([t]) + struct.pack("<H", 8000) + COLLATION
    if t == 0xA5:
        return bytes([t]) + struct.pack("<H", 8000)
    raise SqlError(50000, "stand-in: cannot send type 0x%02X" % t)


def encode(info, v):
    """A value in the wire form of info's type (nullable types only)."""
    t = info["type"]
    if t in (0xE7, 0xA7):
        if v is None:
            return b"\xff\xff"
        data = str(v).encode("utf-16-le")[:8000] if t == 0xE7 else str(v).encode(CODEPAGE)[:8000]
        return struct.pack("<H", len(data)) + data
    if t == 0xA5:
        if v is None:
            return b"\xff\xff"
        return struct.pack("<H", len(v)) + bytes(v)
    if v is None:
        return b"\x00"
    if t == 0x26:
        n = info["len"]
        return bytes([n]) + int(v).to_bytes(n, "little", signed=n > 1)
    if t == 0x68:
        return b"\x01" + (b"\x01" if v else b"\x00")
    if t == 0x6D:
        return b"\x08" + struct.pack("<d", float(v))
    if t == 0x6E:
        m = int((decimal.Decimal(v) * 10000).to_integral_value())
        return b"\x08" + struct.pack("<iI", m >> 32, m & 0xFFFFFFFF)
    if t == 0x6F:
        if isinstance(v, datetime.date) and not isinstance(v, datetime.datetime):
            v = datetime.datetime(v.year, v.month, v.day)
        delta = v - EPOCH
        ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
        return b"\x08" + struct.pack("<iI", delta.days, ticks)
    if t in (0x6A, 0x6C):
        d = decimal.Decimal(v).scaleb(info["scale"]).to_integral_value()
        return bytes([17, 0 if d < 0 else 1]) + int(abs(d)).to_bytes(16, "little")
    raise SqlError(50000, "stand-in: cannot send type 0x%02X" % t)


def column_info(field, desc):
    """TDS type of a MariaDB result column."""
    code, length, scale = desc[1], desc[3] or 0, desc[5] or 0
    T = pymysql.constants.FIELD_TYPE
    if code == T.TINY and length == 1:
        return {"type": 0x68, "len": 1}
    if code in (T.TINY, T.SHORT, T.YEAR):
        return {"type": 0x26, "len": 2}
    if code in (T.LONG, T.INT24):
        return {"type": 0x26, "len": 4}
    if code == T.LONGLONG:
        return {"type": 0x26, "len": 8}
    if code in (T.DECIMAL, T.NEWDECIMAL):
        return {"type": 0x6A, "prec": 38, "scale": scale}
    if code in (T.FLOAT, T.DOUBLE):
        return {"type": 0x6D, "len": 8}
    if code in (T.DATETIME, T.TIMESTAMP, T.DATE):
        return {"type": 0x6F, "len": 8}
    if code in (T.BLOB, T.TINY_BLOB, T.MEDIUM_BLOB, T.LONG_BLOB, T.VAR_STRING, T.STRING) and field.charsetnr == 63:
        return {"type": 0xA5}
    return {"type": 0xE7}


def token_error(number, message, klass=16, state=1):
    body = struct.pack("<iBB", number, state, klass) + usvarchar(message) + bvarchar("HISCLINIC") + bvarchar("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body


def token_done(token, status=0, count=0, curcmd=0xC1):
    return bytes([token]) + struct.pack("<HHQ", status, curcmd, count)


def token_envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b"\xE3" + struct.pack("<H", len(body)) + body


DONE_MORE, DONE_ERROR, DONE_COUNT = 0x1, 0x2, 0x10


class Session(socketserver.BaseRequestHandler):
    def setup(self):
        self.db = None
        self.tran = 0

    def read_message(self):
        data, ptype = b"", None
        while True:
            head = self.recv_exact(8)
            if head is None:
                return None, None
            ptype, status, length = head[0], head[1], struct.unpack(">H", head[2:4])[0]
            data += self.recv_exact(length - 8)
            if status & 0x01:
                return ptype, data

    def recv_exact(self, n):
        out = b""
        while len(out) < n:
            chunk = self.request.recv(n - len(out))
            if not chunk:
                return None
            out += chunk
        return out

    def send(self, payload, ptype=4):
        room = PACKET - 8
        chunks = [payload[i:i + room] for i in range(0, len(payload), room)] or [b""]
        for i, chunk in enumerate(chunks):
            last = i == len(chunks) - 1
            head = struct.pack(">BBHHBB", ptype, 1 if last else 0, len(chunk) + 8, 0, (i + 1) % 256, 0)
            self.request.sendall(head + chunk)

    def handle(self):
        try:
            while True:
                ptype, data = self.read_message()
                if ptype is None:
                    return
                if ptype == 18:
                    self.send(self.prelogin())
                elif ptype == 16:
                    reply, ok = self.login(data)
                    self.send(reply)
                    if not ok:
                        return
                elif ptype == 6:
                    self.send(token_done(0xFD, 0x20))
                else:
                    self.send(self.request_reply(ptype, data))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.db:
                self.db.close()

    def prelogin(self):
        options = [(0, bytes([15, 0, 0x07, 0xD0, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b""), (4, b"\x00")]
        offset = len(options) * 5 + 1
        head, body = b"", b""
        for key, value in options:
            head += struct.pack(">BHH", key, offset + len(body), len(value))
            body += value
        return head + b"\xFF" + body

    def login(self, data):
        def field(index):
            off, length = struct.unpack_from("<HH", data, 36 + index * 4)
            return data[off:off + length * 2]
        user = field(1).decode("utf-16-le")
        pwd = bytes(((b ^ 0xA5) >> 4) | (((b ^ 0xA5) & 0x0F) << 4) for b in field(2)).decode("utf-16-le")
        database = field(8).decode("utf-16-le")
        try:
            self.db = self.connect(user, pwd, None if database.lower() in ("", "master") else database)
        except pymysql.err.MySQLError as e:
            return token_error(18456, "用户 '%s' 登录失败。(%s)" % (user, e.args[-1]), 14) + token_done(0xFD, DONE_ERROR), False
        out = token_envchange(1, bvarchar(database or "master"), bvarchar("master"))
        out += token_envchange(7, bytes([5]) + COLLATION, b"\x00")
        out += token_envchange(4, bvarchar(str(PACKET)), bvarchar(str(PACKET)))
        ack = b"\x01" + bytes([0x74, 0, 0, 4]) + bvarchar("Microsoft SQL Server") + bytes([15, 0, 0x07, 0xD0])
        out += b"\xAD" + struct.pack("<H", len(ack)) + ack
        return out + token_done(0xFD), True

    def connect(self, user, pwd, database):
        self.login_args = dict(host=DB_HOST, port=DB_PORT, user=user, password=pwd)
        return pymysql.connect(database=database, charset="utf8mb4", autocommit=True,
                               client_flag=pymysql.constants.CLIENT.MULTI_STATEMENTS, **self.login_args)

    def request_reply(self, ptype, data):
        r = Reader(data)
        r.take(r.u32() - 4)  # ALL_HEADERS
        try:
            if ptype == 1:
                return self.batch(r.data[r.pos:].decode("utf-16-le"))
            if ptype == 3:
                return self.rpc(r)
            if ptype == 14:
                return self.transaction(r)
            raise SqlError(50000, "stand-in: unsupported request %d" % ptype)
        except SqlError as e:
            return token_error(e.number, e.message, e.klass) + token_done(0xFE if ptype == 3 else 0xFD, DONE_ERROR)
        except pymysql.err.MySQLError as e:
            number = e.args[0] if e.args and isinstance(e.args[0], int) else 50000
            return token_error(number, str(e.args[-1])) + token_done(0xFE if ptype == 3 else 0xFD, DONE_ERROR)

    def transaction(self, r):
        kind = r.u16()
        with self.db.cursor() as cur:
            if kind == 5:
                cur.execute("START TRANSACTION")
                self.tran += 1
                env = token_envchange(8, b"\x08" + struct.pack("<Q", self.tran), b"\x00")
            elif kind in (7, 8):
                cur.execute("COMMIT" if kind == 7 else "ROLLBACK")
                env = token_envchange(9 if kind == 7 else 10, b"\x00", b"\x08" + struct.pack("<Q", self.tran))
            else:
                env = b""
        return env + token_done(0xFD)

    def results(self, cur, done_token):
        """Every result set and row count of the statement just run on cur."""
        out = b""
        while True:
            if cur.description:
                fields = cur._result.fields
                infos = [column_info(f, d) for f, d in zip(fields, cur.description)]
                meta = struct.pack("<H", len(infos))
                for info, d in zip(infos, cur.description):
                    meta += struct.pack("<IH", 0, 0x0009) + type_info_bytes(info) + bvarchar(d[0])
                out += b"\x81" + meta
                rows = cur.fetchall()
                for row in rows:
                    out += b"\xD1" + b"".join(encode(i, v) for i, v in zip(infos, row))
                out += token_done(done_token, DONE_MORE | DONE_COUNT, len(rows))
            elif 0 <= cur.rowcount < 2 ** 63:
                out += token_done(done_token, DONE_MORE | DONE_COUNT, cur.rowcount, 0xC5)
            if not cur.nextset():
                return out

    def batch(self, text):
        m = re.match(r"\s*RESTORE\s+DATABASE\s+\[((?:[^\]]|\]\])+)\]\s+FROM\s+DISK\s*=\s*'((?:[^']|'')*)'", text, re.I)
        if m:
            return self.restore(m.group(1).replace("]]", "]"), m.group(2).replace("''", "'").replace("\\", "/"))
        with self.db.cursor() as cur:
            cur.execute(text)
            return self.results(cur, 0xFD) + token_done(0xFD)

    def restore(self, name, path):
        if not os.path.isfile(path):
            raise SqlError(3201, "无法打开备份设备 '%s'。" % path)
        with self.db.cursor() as cur:
            cur.execute("DROP DATABASE IF EXISTS `%s`" % name.replace("`", "``"))
            cur.execute("CREATE DATABASE `%s` CHARACTER SET utf8mb4" % name.replace("`", "``"))
        a = self.login_args
        with open(path, "rb") as script:
            run = subprocess.run(["mariadb", "-h", a["host"], "-P", str(a["port"]), "-u", a["user"], "--default-character-set=utf8mb4", name],
                                 stdin=script, capture_output=True, env=dict(os.environ, MYSQL_PWD=a["password"]))
        if run.returncode:
            raise SqlError(3013, "RESTORE DATABASE 异常终止。" + run.stderr.decode("utf-8", "replace"))
        return token_done(0xFD)

    def rpc(self, r):
        length = r.u16()
        if length == 0xFFFF:
            proc_id = r.u16()
            name = {10: "sp_executesql"}.get(proc_id)
            if name is None:
                raise SqlError(50000, "stand-in: unsupported procedure id %d" % proc_id)
        else:
            name = r.take(length * 2).decode("utf-16-le")
        r.u16()  # option flags
        params = []
        while r.pos < len(r.data):
            pname, status = r.bvarchar(), r.u8()
            info = r.type_info()
            params.append((pname, status, info, r.value(info)))
        if name.lower() == "sp_executesql":
            return self.executesql(params)
        return self.call(name.split(".")[-1].strip("[]"), params)

    def executesql(self, params):
        text = params[0][3]
        with self.db.cursor() as cur:
            for pname, _, _, value in params[2:]:
                cur.execute("SET %s = %%s" % pname, (value,))
            cur.execute(text)
            return self.results(cur, 0xFF) + token_done(0xFE)

    def call(self, proc, params):
        with self.db.cursor() as cur:
            cur.execute("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS "
                        "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = %s AND ROUTINE_TYPE = 'PROCEDURE' "
                        "ORDER BY ORDINAL_POSITION", (proc,))
            declared = cur.fetchall()
            cur.execute("SELECT COUNT(*) FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = %s", (proc,))
            if not cur.fetchone()[0]:
                raise SqlError(2812, "找不到存储过程 '%s'。" % proc)
            given = {p[0].lstrip("@").lower(): p for p in params}
            args, values, outputs = [], [], []
            for pname, mode in declared:
                p = given.get(pname.lower())
                if mode == "IN":
                    args.append("%s")
                    values.append(p[3] if p else None)
                else:
                    args.append("@" + pname)
                    cur.execute("SET @%s = %%s" % pname, (p[3] if p else None,))
                    if p and p[1] & 0x01:
                        outputs.append((pname, p))
            cur.execute("CALL `%s`(%s)" % (proc, ",".join(args)), values)
            out = self.results(cur, 0xFF)
            out += b"\x79" + struct.pack("<i", 0)
            for pname, (given_name, _, info, _) in outputs:
                cur.execute("SELECT @%s" % pname)
                value = cur.fetchone()[0]
                ordinal = params.index(given[pname.lower()])
                out += b"\xAC" + struct.pack("<H", ordinal) + bvarchar(given_name) + b"\x01" + struct.pack("<IH", 0, 0x0009)
                out += type_info_bytes(info) + encode(info, value)
        return out + token_done(0xFE)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    with Server(("127.0.0.1", PORT), Session) as server:
        server.serve_forever()
