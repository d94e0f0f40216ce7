#!/usr/bin/python3
"""Stand-in for Microsoft SQL Server / LocalDB, for tests and runs on this machine.

It listens on 127.0.0.1, speaks the subset of TDS 7.4 that System.Data.SqlClient (Mono's
managed client, also used by Dapper and Entity Framework 6) needs, and runs every statement on
SQLite: one SQLite file per database name in the data folder. A database's tables are created
from its T-SQL schema file when its SQLite file is new.

    /usr/bin/python3 stubs/sqlserver/sqlserver.py --port 14330 --data /tmp/sqldata \
        --schema LocalDB=src/Database/LocalDB.sql --schema DB_RALVEREL=src/Database/DB_RALVEREL.sql

Supported: PRELOGIN without encryption (and without MARS: the answer turns MARS off, so the
client never wraps packets in SMP), LOGIN7 with any user and password, SQL batches, RPC
sp_executesql with typed parameters, and transaction manager requests (begin, commit,
rollback). T-SQL is translated only as far as the program's own statements and those of
Entity Framework 6's SQL Server provider need (see translate()); SQLite runs the rest as it is.
Standard library only. --verbose logs every statement and its translation to stderr.
"""

import argparse
import datetime
import decimal
import os
import re
import socket
import sqlite3
import struct
import sys
import threading
import traceback
import uuid

VERBOSE = False
SERVER_NAME = 'sqlserver-stand-in'
SERVER_VERSION = (15, 0, 2000)          # reported as SQL Server 2019 in LOGINACK
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])   # SQL_Latin1_General_CP1_CI_AS
LOCK_TIMEOUT = 20                       # seconds to wait for another session's transaction


def log(*parts):
    if VERBOSE:
        print('[sqlserver]', *parts, file=sys.stderr, flush=True)


class SqlError(Exception):
    """An error reported to the client as a TDS ERROR token."""

    def __init__(self, message, number=50000, severity=16):
        super().__init__(message)
        self.number = number
        self.severity = severity


# ---------------------------------------------------------------------------------------------
# Values read from SQLite carry the SQL type their column declares: converters registered for
# the declared type names wrap them in these subclasses, and the encoder picks the TDS type
# from the class. FLOAT and NVARCHAR columns need no converter: their values always come back
# as Python float and str, which are sent as float and nvarchar anyway (and a converter would
# only see SQLite's 15-digit text of a float). Values of expressions (COUNT(*), literals) stay
# plain Python values and are typed from the values.

class Int32(int): pass
class Int64(int): pass
class Bit(int): pass
class Decimal(decimal.Decimal): pass
class DateTime(datetime.datetime): pass
class DateTime2(datetime.datetime): pass
class Guid(str): pass


def parse_datetime(text):
    value = datetime.datetime.fromisoformat(text.strip().replace('T', ' '))
    return value.replace(tzinfo=None)


def register_converters():
    def converter(tag, parse):
        def convert(raw):
            text = raw.decode('utf-8', 'replace')
            try:
                value = parse(text)
            except ValueError:
                return text                  # not of the declared type: sent as text
            if isinstance(value, datetime.datetime):
                return tag.combine(value.date(), value.time())
            return tag(value)
        return convert

    for names, tag, parse in [
            (('INT', 'INTEGER'), Int32, int),
            (('BIGINT',), Int64, int),
            (('BIT',), Bit, lambda t: int(float(t)) != 0),
            (('DECIMAL', 'NUMERIC'), Decimal, decimal.Decimal),
            (('DATETIME', 'SMALLDATETIME'), DateTime, parse_datetime),
            (('DATETIME2', 'DATE'), DateTime2, parse_datetime),
            (('UNIQUEIDENTIFIER',), Guid, lambda t: str(uuid.UUID(t)))]:
        for name in names:
            sqlite3.register_converter(name, converter(tag, parse))


# ---------------------------------------------------------------------------------------------
# T-SQL to SQLite. Statements are handled as token lists; whitespace and comments are dropped
# and the tokens are joined with single spaces again.

TOKEN_RE = re.compile(r"""
    (?P<ws>\s+|--[^\n]*|/\*.*?\*/)
  | (?P<str>[Nn]?'(?:[^']|'')*')
  | (?P<ident>\[(?:[^\]]|\]\])*\]|"(?:[^"]|"")*")
  | (?P<var>@@?[\w$#]+)
  | (?P<num>(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)
  | (?P<word>[A-Za-z_#][\w$#]*)
  | (?P<op><>|!=|<=|>=|\|\||\S)
""", re.S | re.X)

STATEMENT_STARTS = {'SELECT', 'INSERT', 'UPDATE', 'DELETE', 'MERGE'}
CURCMD = {'SELECT': 0xC1, 'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5, 'MERGE': 0x117}


def tokenize(sql):
    return [m.group() for m in TOKEN_RE.finditer(sql) if m.lastgroup != 'ws']


def word(token):
    """A token upper-cased, so that keywords compare easily ([quoted] names stay bracketed)."""
    return token.upper()


def matching_paren(tokens, i):
    depth = 0
    for j in range(i, len(tokens)):
        if tokens[j] == '(':
            depth += 1
        elif tokens[j] == ')':
            depth -= 1
            if depth == 0:
                return j
    raise SqlError("Incorrect syntax: unbalanced '('.", 102)


def split_statements(tokens):
    """Split a batch at ';' and where a new statement starts without one (as in EF6's
    'INSERT ... VALUES (...) SELECT [Id] FROM ...')."""
    statements, current, depth = [], [], 0
    for token in tokens:
        if token == ';' and depth == 0:
            if current:
                statements.append(current)
            current = []
            continue
        if depth == 0 and current and word(token) in STATEMENT_STARTS and starts_new_statement(current, token):
            statements.append(current)
            current = []
        depth += {'(': 1, ')': -1}.get(token, 0)
        current.append(token)
    if current:
        statements.append(current)
    return statements


def starts_new_statement(current, token):
    """Does keyword token (at parenthesis depth 0) begin a new statement after current?"""
    first = word(current[0])
    if first in ('UPDATE', 'DELETE'):
        return True
    if first == 'INSERT':                    # INSERT ... VALUES (...) ends the INSERT
        return 'VALUES' in [word(t) for t in current]
    if first == 'SELECT':
        return word(token) != 'SELECT' or word(current[-1]) not in ('UNION', 'ALL', 'EXCEPT', 'INTERSECT')
    return False                             # MERGE, CREATE, WITH ...: only ';' ends them


def rewrite_common(tokens):
    """Token rewrites that apply to every statement."""
    out = []
    i = 0
    while i < len(tokens):
        token, upper = tokens[i], word(tokens[i])
        if token[:2] in ("N'", "n'"):
            out.append(token[1:])                         # N'text' -> 'text'
        elif upper in ('DBO', '[DBO]') and tokens[i + 1:i + 2] == ['.'] and (not out or out[-1] != '.'):
            i += 1                                        # [dbo].[T] -> [T]
        elif upper == '@@ROWCOUNT':
            out.append('@__rowcount')                     # bound to the previous statement's count
        elif token.startswith('@'):
            out.append(token.lower())                     # T-SQL parameter names ignore case
        elif upper == 'SCOPE_IDENTITY':
            out.append('last_insert_rowid')
        elif upper == 'INSERT' and i == 0 and word((tokens[1:2] or [''])[0]) != 'INTO':
            out += ['INSERT', 'INTO']                     # INSERT [T](...) -> INSERT INTO [T](...)
        else:
            out.append(token)
        i += 1
    return out


def rewrite_top(tokens):
    """SELECT [DISTINCT] TOP (n) ... -> SELECT [DISTINCT] ... LIMIT n, at the SELECT's own level."""
    i = 0
    while i < len(tokens):
        if word(tokens[i]) == 'TOP' and i > 0 and word(tokens[i - 1]) in ('SELECT', 'DISTINCT'):
            end = matching_paren(tokens, i + 1) if tokens[i + 1] == '(' else i + 1
            limit = tokens[i + 1:end + 1]
            del tokens[i:end + 1]
            depth, k = 0, i
            while k < len(tokens) and depth >= 0:
                depth += {'(': 1, ')': -1}.get(tokens[k], 0)
                k += 1
            k = k - 1 if depth < 0 else k
            tokens[k:k] = ['LIMIT'] + limit
        i += 1
    return tokens


def rewrite_create_table(tokens):
    """In CREATE TABLE: 'INT IDENTITY(1,1) ... PRIMARY KEY' -> 'INTEGER PRIMARY KEY AUTOINCREMENT ...'
    (the rowid, so SQLite generates the ids), and DATETIME columns get SQL Server's lower bound."""
    if [word(t) for t in tokens[:2]] != ['CREATE', 'TABLE']:
        return tokens
    i = 0
    while i < len(tokens):
        if word(tokens[i]) == 'IDENTITY':
            end = matching_paren(tokens, i + 1) if tokens[i + 1:i + 2] == ['('] else i
            tokens[i - 1:end + 1] = ['INTEGER', 'PRIMARY', 'KEY', 'AUTOINCREMENT']
            i += 3
            while tokens[i] not in (',', ')'):      # drop the column's own PRIMARY KEY
                if word(tokens[i]) == 'PRIMARY' and word(tokens[i + 1]) == 'KEY':
                    del tokens[i:i + 2]
                else:
                    i += 1
        elif word(tokens[i]) == 'DATETIME' and tokens[i - 2] in ('(', ','):
            column = tokens[i - 1]
            while tokens[i] not in (',', ')'):
                i = matching_paren(tokens, i) + 1 if tokens[i] == '(' else i + 1
            tokens[i:i] = ['CONSTRAINT', 'datetime_range', 'CHECK', '(', column, '>=', "'1753-01-01'", ')']
        i += 1
    return tokens


def translate_merge(tokens):
    """MERGE INTO T AS target USING (...) AS source ON cond
         WHEN MATCHED THEN UPDATE SET ... WHEN NOT MATCHED THEN INSERT (cols) VALUES (vals)
    -> UPDATE T AS target SET ... FROM (...) AS source WHERE cond
       INSERT INTO T (cols) SELECT vals FROM (...) AS source
         WHERE NOT EXISTS (SELECT 1 FROM T AS target WHERE cond)"""
    def expect(i, keyword):
        if i >= len(tokens) or word(tokens[i]) != keyword:
            raise SqlError('MERGE: expected %s near %r' % (keyword, ' '.join(tokens[i:i + 5])), 102)
        return i + 1

    i = 2 if len(tokens) > 1 and word(tokens[1]) == 'INTO' else 1
    table = tokens[i]
    i += 1
    if word(tokens[i]) == 'AS':
        i += 1
    target = table
    if word(tokens[i]) != 'USING':
        target = tokens[i]
        i += 1
    i = expect(i, 'USING')
    end = matching_paren(tokens, i) if tokens[i] == '(' else i
    source = tokens[i:end + 1]
    i = end + 1
    if word(tokens[i]) == 'AS':
        i += 1
    source_alias = tokens[i]
    i = expect(i + 1, 'ON')
    clauses, current, depth = [], None, 0
    condition = []
    for token in tokens[i:]:
        depth += {'(': 1, ')': -1}.get(token, 0)
        if depth == 0 and word(token) == 'WHEN':
            current = []
            clauses.append(current)
        elif current is None:
            condition.append(token)
        else:
            current.append(token)

    statements = []
    for clause in clauses:
        words = [word(t) for t in clause]
        then = words.index('THEN') if 'THEN' in words else len(clause)
        head, action = words[:then], clause[then + 1:]
        if head == ['MATCHED'] and action and word(action[0]) == 'UPDATE':
            statements.append(['UPDATE', table, 'AS', target] + action[1:] + ['FROM'] + source
                              + ['AS', source_alias, 'WHERE'] + condition)
        elif head in (['NOT', 'MATCHED'], ['NOT', 'MATCHED', 'BY', 'TARGET']) and action and word(action[0]) == 'INSERT':
            values_at = [word(t) for t in action].index('VALUES')
            values = action[values_at + 1:]
            if not values or values[0] != '(' or matching_paren(values, 0) != len(values) - 1:
                raise SqlError('MERGE: expected VALUES (...) in WHEN NOT MATCHED', 102)
            where = ['NOT', 'EXISTS', '(', 'SELECT', '1', 'FROM', table, 'AS', target, 'WHERE'] + condition + [')']
            statements.append(['INSERT', 'INTO', table] + action[1:values_at] + ['SELECT'] + values[1:-1]
                              + ['FROM'] + source + ['AS', source_alias, 'WHERE'] + where)
        else:
            raise SqlError('MERGE: only WHEN MATCHED THEN UPDATE and WHEN NOT MATCHED THEN INSERT are supported', 102)
    return statements


CAST_KINDS = {'BIT': 'bit', 'INT': 'int', 'BIGINT': 'bigint', 'FLOAT': 'float', 'DECIMAL': 'decimal',
              'NUMERIC': 'decimal', 'NVARCHAR': 'nvarchar', 'VARCHAR': 'nvarchar'}


def cast_types(tokens):
    """Result types that SQLite cannot know: for each item of a SELECT's own select list that is
    CAST(... AS type), or CASE ... THEN CAST(... AS type) as in EF6's Any(), that type; else None."""
    if not tokens or word(tokens[0]) != 'SELECT':
        return []
    start = 2 if len(tokens) > 1 and word(tokens[1]) == 'DISTINCT' else 1
    items, current, depth = [], [], 0
    for token in tokens[start:]:
        if depth == 0 and (token == ',' or word(token) == 'FROM'):
            items.append(current)
            current = []
            if word(token) == 'FROM':
                break
            continue
        depth += {'(': 1, ')': -1}.get(token, 0)
        current.append(token)
    else:
        items.append(current)
    return [cast_type(item) for item in items]


def cast_type(item):
    words = [word(t) for t in item]
    if words[:2] == ['CAST', '(']:
        depth = 0
        for j, token in enumerate(item[1:-1], 1):
            depth += {'(': 1, ')': -1}.get(token, 0)
            if depth == 1 and words[j] == 'AS':
                return CAST_KINDS.get(words[j + 1])
    if words[:1] == ['CASE']:
        for j in range(len(words) - 1):
            if words[j] in ('THEN', 'ELSE') and words[j + 1] == 'CAST':
                return cast_type(item[j + 1:])
    return None


def translate(sql):
    """T-SQL batch -> list of (kind, [SQLite statements], result types), one per T-SQL statement."""
    result = []
    for statement in split_statements(tokenize(sql)):
        tokens = rewrite_common(statement)
        if not tokens:
            continue
        kind = word(tokens[0])
        parts = translate_merge(tokens) if kind == 'MERGE' else [tokens]
        parts = [rewrite_top(rewrite_create_table(p)) for p in parts]
        result.append((kind, [' '.join(p) for p in parts], cast_types(parts[-1])))
    return result


# ---------------------------------------------------------------------------------------------
# Databases: one SQLite file each. Each session has its own SQLite connection; a session's
# requests, and a session's whole transaction, run while other sessions on that database wait.

def serverproperty(name):
    return {'ENGINEEDITION': 3, 'EDITION': 'Enterprise Edition', 'PRODUCTVERSION': '%d.%d.%d.0' % SERVER_VERSION,
            'SERVERNAME': SERVER_NAME, 'MACHINENAME': SERVER_NAME}.get(str(name).upper())


class Database:
    def __init__(self, name, path):
        self.name, self.path = name, path
        self.cond = threading.Condition()
        self.owner = None                    # session holding an open transaction

    def connect(self):
        conn = sqlite3.connect(self.path, detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None,
                               timeout=5)
        conn.create_function('serverproperty', 1, serverproperty)
        conn.execute('PRAGMA synchronous = OFF')      # a test stand-in: speed over durability
        return conn

    def create_tables(self, schema_file):
        with open(schema_file, encoding='utf-8-sig') as f:
            schema = f.read()
        conn = self.connect()
        try:
            for kind, statements, _ in translate(schema):
                for statement in statements:
                    log('schema', self.name, '|', statement)
                    conn.execute(statement)
        finally:
            conn.close()

    def wait_turn(self, session):
        """Call with self.cond held."""
        if not self.cond.wait_for(lambda: self.owner in (None, session), timeout=LOCK_TIMEOUT):
            raise SqlError('Lock request time out period exceeded: another connection has an open '
                           'transaction on database %s.' % self.name, 1222)


DATABASES = {}                           # upper-cased name -> Database
DATABASES_LOCK = threading.Lock()
DATA_DIR = '.'


def open_database(name):
    with DATABASES_LOCK:
        key = name.upper()
        if key not in DATABASES:
            path = os.path.join(DATA_DIR, name + '.sqlite')
            if not name or not re.fullmatch(r'[\w.-]+', name) or not os.path.exists(path):
                raise SqlError('Cannot open database "%s" requested by the login. The login failed.' % name, 4060, 11)
            DATABASES[key] = Database(name, path)
        return DATABASES[key]


# ---------------------------------------------------------------------------------------------
# TDS encoding of results.

def b_varchar(text):
    data = text.encode('utf-16-le')[:510]
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode('utf-16-le')[:8000]
    return struct.pack('<H', len(data) // 2) + data


def done_token(token, status, curcmd=0, count=0):
    return struct.pack('<BHHQ', token, status, curcmd, count)


DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xE3' + struct.pack('<H', len(body)) + body


def error_token(message, number=50000, severity=16):
    body = (struct.pack('<iBB', number, 1, severity) + us_varchar(message) + b_varchar(SERVER_NAME)
            + b_varchar('') + struct.pack('<i', 1))
    return b'\xAA' + struct.pack('<H', len(body)) + body


EPOCH_1900 = datetime.datetime(1900, 1, 1)
EPOCH_0001 = datetime.datetime(1, 1, 1)


def encode_datetime(v):
    delta = v - EPOCH_1900
    ticks = round((delta.seconds + delta.microseconds / 1e6) * 300)
    days = delta.days + ticks // (300 * 86400)
    return b'\x08' + struct.pack('<iI', days, ticks % (300 * 86400))


def encode_datetime2(v):
    delta = v - EPOCH_0001
    hundred_ns = (delta.seconds * 1000000 + delta.microseconds) * 10
    return b'\x08' + hundred_ns.to_bytes(5, 'little') + delta.days.to_bytes(3, 'little')


def encode_nvarchar(v):
    if v is None:
        return b'\xFF\xFF'
    data = str(v).encode('utf-16-le')
    return struct.pack('<H', len(data)) + data


def encode_plp(v):
    if v is None:
        return b'\xFF' * 8
    data = str(v).encode('utf-16-le')
    return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\x00' * 4


def fixed(size, pack):
    return lambda v: b'\x00' if v is None else bytes([size]) + pack(v)


def column_kind(values):
    """Pick the TDS type of a result column: the declared type if the values carry one, else
    one that fits the values."""
    present = [v for v in values if v is not None]
    for v in present:
        for tag, kind in TAG_KINDS:
            if type(v) is tag:
                return kind
    if present and all(isinstance(v, int) for v in present):
        return 'int' if all(-2**31 <= v < 2**31 for v in present) else 'bigint'
    if present and all(isinstance(v, (int, float)) for v in present):
        return 'float'
    return 'nvarchar'


TAG_KINDS = [(Int32, 'int'), (Int64, 'bigint'), (Bit, 'bit'), (Decimal, 'decimal'), (DateTime, 'datetime'),
             (DateTime2, 'datetime2'), (Guid, 'uniqueidentifier')]


def column_encoding(values, kind=None):
    """-> (TYPE_INFO bytes, value encoder) for one result column."""
    kind = kind or column_kind(values)
    if kind == 'int':
        return b'\x26\x04', fixed(4, lambda v: struct.pack('<i', int(v)))
    if kind == 'bigint':
        return b'\x26\x08', fixed(8, lambda v: struct.pack('<q', int(v)))
    if kind == 'bit':
        return b'\x68\x01', fixed(1, lambda v: b'\x01' if v else b'\x00')
    if kind == 'float':
        return b'\x6D\x08', fixed(8, lambda v: struct.pack('<d', float(v)))
    if kind == 'decimal':
        scale = min(38, max([0] + [-decimal.Decimal(str(v)).as_tuple().exponent for v in values if v is not None]))

        def encode_decimal(v):
            if v is None:
                return b'\x00'
            scaled = int(decimal.Decimal(str(v)).scaleb(scale).to_integral_value())
            return b'\x11' + (b'\x01' if scaled >= 0 else b'\x00') + abs(scaled).to_bytes(16, 'little')
        return bytes([0x6A, 17, 38, scale]), encode_decimal
    if kind == 'datetime':
        return b'\x6F\x08', lambda v: b'\x00' if v is None else encode_datetime(v)
    if kind == 'datetime2':
        return b'\x2A\x07', lambda v: b'\x00' if v is None else encode_datetime2(v)
    if kind == 'uniqueidentifier':
        return b'\x24\x10', fixed(16, lambda v: uuid.UUID(str(v)).bytes_le)
    if any(v is not None and len(str(v).encode('utf-16-le')) > 8000 for v in values):
        return b'\xE7\xFF\xFF' + COLLATION, encode_plp                  # nvarchar(max)
    return b'\xE7' + struct.pack('<H', 8000) + COLLATION, encode_nvarchar  # nvarchar(4000)


def result_set(names, rows, types=()):
    types = list(types) + [None] * len(names)
    columns = [column_encoding([row[i] for row in rows], types[i]) for i in range(len(names))]
    out = bytearray(b'\x81' + struct.pack('<H', len(names)))
    for name, (type_info, _) in zip(names, columns):
        out += struct.pack('<IH', 0, 0x0001) + type_info + b_varchar(name or '')
    for row in rows:
        out += b'\xD1'
        for value, (_, encode) in zip(row, columns):
            out += encode(value)
    return bytes(out)


# ---------------------------------------------------------------------------------------------
# TDS decoding of requests.

class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, n):
        if self.pos + n > len(self.data):
            raise SqlError('Malformed request: unexpected end of data.', 50000, 20)
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def u8(self):
        return self.take(1)[0]

    def skip_all_headers(self):
        self.pos += struct.unpack_from('<I', self.data, self.pos)[0]

    def plp(self):
        """A PLP value (nvarchar(max)): total length, then chunks up to a zero-length one."""
        if self.unpack('<Q') == 0xFFFFFFFFFFFFFFFF:
            return None
        chunks = []
        while True:
            size = self.unpack('<I')
            if size == 0:
                return b''.join(chunks)
            chunks.append(self.take(size))


def decode_number(t, raw):
    if t == 0x26:                                           # INTN (tinyint is unsigned)
        return int.from_bytes(raw, 'little', signed=len(raw) > 1)
    if t == 0x68:                                           # BITN
        return 1 if raw[0] else 0
    if t == 0x6D:                                           # FLTN
        return struct.unpack('<d' if len(raw) == 8 else '<f', raw)[0]
    days, ticks = struct.unpack('<iI', raw)                 # DATETIMN: days since 1900, 1/300 s
    return EPOCH_1900 + datetime.timedelta(days=days, microseconds=round(ticks * 10000 / 3))


def read_param_value(r):
    """Read TYPE_INFO and value of an RPC parameter; returns a value SQLite can bind."""
    t = r.u8()
    if t in (0x26, 0x68, 0x6D, 0x6F):                       # INTN, BITN, FLTN, DATETIMN
        r.u8()
        n = r.u8()
        return None if n == 0 else decode_number(t, r.take(n))
    if t in (0x6A, 0x6C):                                   # DECIMALN, NUMERICN
        r.u8()
        r.u8()
        scale = r.u8()
        n = r.u8()
        if n == 0:
            return None
        raw = r.take(n)
        magnitude = int.from_bytes(raw[1:], 'little')
        return float(decimal.Decimal(magnitude if raw[0] else -magnitude).scaleb(-scale))
    if t == 0x24:                                           # GUIDN
        r.u8()
        n = r.u8()
        return None if n == 0 else str(uuid.UUID(bytes_le=r.take(n)))
    if t in (0x28, 0x2A):                                   # DATEN, DATETIME2N
        scale = r.u8() if t == 0x2A else 0
        n = r.u8()
        if n == 0:
            return None
        raw = r.take(n)
        days = int.from_bytes(raw[-3:], 'little')
        units = int.from_bytes(raw[:-3], 'little')
        micro = round(units * 10 ** (6 - scale)) if scale <= 6 else round(units / 10 ** (scale - 6))
        return EPOCH_0001 + datetime.timedelta(days=days, microseconds=micro)
    if t in (0xE7, 0xEF, 0xA7, 0xAF):                       # NVARCHAR, NCHAR, VARCHAR, CHAR
        max_len = r.unpack('<H')
        r.take(5)
        encoding = 'utf-16-le' if t in (0xE7, 0xEF) else 'cp1252'
        if max_len == 0xFFFF:
            raw = r.plp()
        else:
            n = r.unpack('<H')
            raw = None if n == 0xFFFF else r.take(n)
        return None if raw is None else raw.decode(encoding, 'replace')
    if t in (0x63, 0x23):                                   # NTEXT, TEXT
        r.unpack('<I')
        r.take(5)
        n = r.unpack('<I')
        if n == 0xFFFFFFFF:
            return None
        return r.take(n).decode('utf-16-le' if t == 0x63 else 'cp1252', 'replace')
    raise SqlError('The SQL Server stand-in does not support parameter type 0x%02X.' % t, 50000)


def to_sqlite(value):
    if isinstance(value, datetime.datetime):
        return value.isoformat(' ', 'microseconds')
    return value


# ---------------------------------------------------------------------------------------------
# One client connection.

class Session(threading.Thread):
    counter = 0

    def __init__(self, sock, address):
        super().__init__(daemon=True)
        Session.counter += 1
        self.spid = 50 + Session.counter % 30000
        self.sock, self.address = sock, address
        self.packet_size = 4096
        self.db = None
        self.conn = None
        self.transaction = 0                 # descriptor of the open transaction, 0 if none
        self.next_transaction = self.spid << 32

    # -- packets --
    def recv_exact(self, n):
        data = bytearray()
        while len(data) < n:
            chunk = self.sock.recv(n - len(data))
            if not chunk:
                raise ConnectionError('client closed the connection')
            data += chunk
        return bytes(data)

    def read_message(self):
        payload, first_status, kind = bytearray(), None, None
        while True:
            header = self.recv_exact(8)
            kind_, status, length = struct.unpack('>BBH', header[:4])
            if kind is None:
                kind, first_status = kind_, status
            payload += self.recv_exact(length - 8)
            if status & 0x01:
                return kind, first_status, bytes(payload)

    def send_message(self, payload, kind=0x04):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        out = bytearray()
        for number, chunk in enumerate(chunks, 1):
            status = 0x01 if number == len(chunks) else 0x00
            out += struct.pack('>BBHHBB', kind, status, len(chunk) + 8, self.spid, number % 256, 0) + chunk
        self.sock.sendall(out)

    # -- main loop --
    def run(self):
        log('connection from %s:%d (spid %d)' % (self.address[0], self.address[1], self.spid))
        try:
            while True:
                kind, status, data = self.read_message()
                if status & 0x08:            # connection reset (pooled connection reused)
                    self.end_transaction(commit=False)
                if kind == 0x12:
                    self.log_prelogin(data)
                    self.send_message(self.prelogin_response())
                elif kind == 0x10:
                    if not self.login(data):
                        break
                elif kind in (0x01, 0x03, 0x0E):
                    self.send_message(self.handle_request(kind, data))
                elif kind == 0x06:
                    log('spid %d attention' % self.spid)
                    self.send_message(done_token(DONE, DONE_ATTN))
                else:
                    self.send_message(error_token('Unsupported TDS message type 0x%02X.' % kind)
                                      + done_token(DONE, DONE_ERROR))
        except (ConnectionError, OSError) as e:
            log('spid %d disconnected: %s' % (self.spid, e))
        except Exception:
            traceback.print_exc()
        finally:
            try:
                self.end_transaction(commit=False)
            except Exception:
                traceback.print_exc()
            if self.conn:
                self.conn.close()
            self.sock.close()

    def log_prelogin(self, data):
        options, pos = {}, 0
        while pos + 5 <= len(data) and data[pos] != 0xFF:
            option, offset, length = struct.unpack_from('>BHH', data, pos)
            options[option] = data[offset:offset + length]
            pos += 5
        log('spid %d prelogin: client asks encryption=%s MARS=%s; answering encryption not supported, MARS off'
            % (self.spid, options.get(1, b'?').hex(), options.get(4, b'?').hex()))

    def prelogin_response(self):
        # VERSION, ENCRYPTION = NOT_SUP, INSTOPT = 0, THREADID (empty), MARS = off.
        options = [(0x00, bytes([SERVER_VERSION[0], SERVER_VERSION[1]]) + struct.pack('>H', SERVER_VERSION[2]) + b'\0\0'),
                   (0x01, b'\x02'), (0x02, b'\x00'), (0x03, b''), (0x04, b'\x00')]
        offset = len(options) * 5 + 1
        head, body = bytearray(), bytearray()
        for option, value in options:
            head += struct.pack('>BHH', option, offset + len(body), len(value))
            body += value
        return bytes(head) + b'\xFF' + bytes(body)

    def login(self, data):
        packet_size = struct.unpack_from('<I', data, 8)[0]

        def field(offset):
            position, chars = struct.unpack_from('<HH', data, offset)
            return data[position:position + 2 * chars].decode('utf-16-le')
        user, database = field(40), field(68)
        log('spid %d login: user=%r database=%r app=%r' % (self.spid, user, database, field(48)))
        try:
            self.db = open_database(database)
            self.conn = self.db.connect()
        except SqlError as e:
            # Number 18456 (login failed) rather than 4060, which the client retries after 10 s.
            self.send_message(error_token(str(e), 18456, 14) + done_token(DONE, DONE_ERROR))
            return False
        if 512 <= packet_size <= 32767:
            self.packet_size = packet_size
        name = 'Microsoft SQL Server'
        major, minor, build = SERVER_VERSION
        ack = b'\x01' + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar(name) + bytes([major, minor, build >> 8, build & 0xFF])
        out = (envchange(1, b_varchar(self.db.name), b_varchar('master'))
               + envchange(7, bytes([5]) + COLLATION, b'\x00')
               + envchange(2, b_varchar('us_english'), b_varchar(''))
               + b'\xAD' + struct.pack('<H', len(ack)) + ack
               + envchange(4, b_varchar(str(self.packet_size)), b_varchar('4096'))
               + done_token(DONE, 0))
        self.send_message(out)
        return True

    # -- requests --
    def handle_request(self, kind, data):
        r = Reader(data)
        if kind == 0x01:
            r.skip_all_headers()
            return self.run_sql(r.data[r.pos:].decode('utf-16-le'), {}, in_rpc=False)
        if kind == 0x03:
            return self.run_rpc(r)
        return self.run_transaction_request(r)

    def run_rpc(self, r):
        try:
            r.skip_all_headers()
            name_length = r.unpack('<H')
            if name_length == 0xFFFF:        # well-known procedure by number; 10 is sp_executesql
                proc_id = r.unpack('<H')
                name = 'sp_executesql' if proc_id == 10 else 'procedure number %d' % proc_id
            else:
                name = r.take(2 * name_length).decode('utf-16-le')
            r.unpack('<H')                   # option flags
            params = []
            while r.pos < len(r.data) and r.data[r.pos] not in (0x80, 0xFF):
                param_name = r.take(2 * r.u8()).decode('utf-16-le')
                r.u8()                       # status flags (output parameters are not returned)
                params.append((param_name, read_param_value(r)))
            if name.lower() not in ('sp_executesql', 'dbo.sp_executesql'):
                raise SqlError('The SQL Server stand-in only runs sp_executesql, not %s.' % name, 2812)
            if not params:
                raise SqlError("Procedure 'sp_executesql' expects parameter '@statement'.", 201)
        except SqlError as e:
            return error_token(str(e), e.number, e.severity) + done_token(DONEPROC, DONE_ERROR)
        values = {p.lstrip('@').lower(): to_sqlite(v) for p, v in params[2:]}
        return self.run_sql(params[0][1] or '', values, in_rpc=True)

    def run_sql(self, sql, params, in_rpc):
        """Run a batch (or sp_executesql's statement); each statement ends with a DONE token
        (DONEINPROC inside an RPC) that carries its row count."""
        log('spid %d %s: %s' % (self.spid, 'rpc' if in_rpc else 'batch', sql.strip()))
        if params:
            log('  params:', params)
        out, dones = bytearray(), []
        try:
            statements = translate(sql)
            with self.db.cond:
                self.db.wait_turn(self)
                rowcount = 0
                for kind, sqlite_statements, types in statements:
                    count, rows, names = None, None, None
                    for statement in sqlite_statements:
                        log('  ->', statement)
                        args = dict(params, __rowcount=rowcount) if '@__rowcount' in statement else params
                        cursor = self.conn.execute(statement, args)
                        if cursor.description is not None:
                            names, rows = [d[0] for d in cursor.description], cursor.fetchall()
                            count = len(rows)
                        elif cursor.rowcount >= 0 and kind in ('INSERT', 'UPDATE', 'DELETE', 'MERGE'):
                            count = (count or 0) + cursor.rowcount
                    if names is not None:
                        out += result_set(names, rows, types)
                    log('  <- %s row(s)%s' % (count, '' if names is not None else ' affected'))
                    rowcount = count or 0
                    out += done_token(DONEINPROC if in_rpc else DONE, DONE_COUNT if count is not None else 0,
                                      0xC1 if names is not None else CURCMD.get(kind, 0), rowcount)
                    dones.append(len(out) - 12)          # offset of that DONE's status
        except Exception as e:               # reported to the client; the session goes on
            log('  !! error:', repr(e))
            missing = re.match(r'You did not supply a value for binding parameter :(\w+)', str(e))
            if missing:
                e = SqlError('Must declare the scalar variable "@%s".' % missing.group(1), 137, 15)
            elif 'datetime_range' in str(e):
                e = SqlError('The conversion of a datetime2 data type to a datetime data type resulted in '
                             'an out-of-range value.\nThe statement has been terminated.', 242)
            out += error_token(str(e), getattr(e, 'number', 50000), getattr(e, 'severity', 16))
            dones.append(None)
        for offset in dones[:-1]:                        # every DONE but the last says "more follows"
            if offset is not None:
                out[offset] |= DONE_MORE
        if dones and dones[-1] is None:
            return bytes(out) + done_token(DONEPROC if in_rpc else DONE, DONE_ERROR)
        if in_rpc:
            if dones:
                out[dones[-1]] |= DONE_MORE
            return bytes(out) + b'\x79' + struct.pack('<i', 0) + done_token(DONEPROC, 0)
        return bytes(out) if dones else done_token(DONE, 0)

    def run_transaction_request(self, r):
        r.skip_all_headers()
        request = r.unpack('<H')
        out = bytearray()
        try:
            if request == 5:                 # begin
                out += self.begin_transaction()
            elif request in (7, 8):          # commit, rollback
                r.take(r.u8())               # transaction name (length in bytes)
                begin_again = r.pos < len(r.data) and r.u8() & 0x01
                out += self.end_transaction(commit=request == 7)
                if begin_again:
                    out += self.begin_transaction()
            else:
                raise SqlError('The SQL Server stand-in does not support transaction request %d.' % request)
        except (SqlError, sqlite3.Error) as e:
            log('  !! error:', e)
            return error_token(str(e), getattr(e, 'number', 50000)) + done_token(DONE, DONE_ERROR)
        return bytes(out) + done_token(DONE, 0)

    def begin_transaction(self):
        if self.transaction:
            raise SqlError('The SQL Server stand-in does not support nested transactions.', 50000)
        with self.db.cond:
            self.db.wait_turn(self)
            self.conn.execute('BEGIN')
            self.db.owner = self
        self.next_transaction += 1
        self.transaction = self.next_transaction
        log('spid %d begin transaction %x' % (self.spid, self.transaction))
        return envchange(8, b'\x08' + struct.pack('<q', self.transaction), b'\x00')

    def end_transaction(self, commit):
        if not self.transaction or self.db is None:
            return b''
        descriptor, self.transaction = self.transaction, 0
        log('spid %d %s transaction %x' % (self.spid, 'commit' if commit else 'rollback', descriptor))
        with self.db.cond:
            try:
                if self.conn.in_transaction:
                    self.conn.execute('COMMIT' if commit else 'ROLLBACK')
            finally:
                self.db.owner = None
                self.db.cond.notify_all()
        return envchange(9 if commit else 10, b'\x00', b'\x08' + struct.pack('<q', descriptor))


# ---------------------------------------------------------------------------------------------

def main():
    global VERBOSE, DATA_DIR
    parser = argparse.ArgumentParser(description='SQL Server / LocalDB stand-in over SQLite (TDS 7.4 subset).')
    parser.add_argument('--port', type=int, default=14330)
    parser.add_argument('--data', required=True, help='folder for the SQLite files, one per database')
    parser.add_argument('--schema', action='append', default=[], metavar='DATABASE=FILE.sql',
                        help='T-SQL schema run when the database file is new (repeatable)')
    parser.add_argument('--verbose', action='store_true', help='log statements and translations to stderr')
    args = parser.parse_args()
    VERBOSE = args.verbose
    DATA_DIR = args.data
    os.makedirs(DATA_DIR, exist_ok=True)
    register_converters()

    for item in args.schema:
        name, _, schema_file = item.partition('=')
        if not name or not schema_file:
            parser.error('--schema expects DATABASE=FILE.sql, got %r' % item)
        path = os.path.join(DATA_DIR, name + '.sqlite')
        database = Database(name, path)
        if not os.path.exists(path):
            try:
                database.create_tables(schema_file)
            except Exception:
                if os.path.exists(path):
                    os.remove(path)
                raise
            log('created %s from %s' % (path, schema_file))
        DATABASES[name.upper()] = database

    server = socket.create_server(('127.0.0.1', args.port))
    print('SQL Server stand-in listening on 127.0.0.1:%d, data in %s' % (args.port, DATA_DIR), file=sys.stderr, flush=True)
    try:
        while True:
            sock, address = server.accept()
            sock.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
            Session(sock, address).start()
    except KeyboardInterrupt:
        pass
    finally:
        server.close()


if __name__ == '__main__':
    main()
