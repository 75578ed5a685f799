// Stand-in for Microsoft SQL Server: one client connection, spoken in as much TDS 7.4 as
// System.Data.SqlClient uses, its statements run on the SQLite file of the database it logs in to.
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServer {
  class TdsSession {

    // SQL_Latin1_General_CP1_CI_AS
    static readonly Byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    const Byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    const UInt16 DONE_MORE = 0x01, DONE_ERROR = 0x02, DONE_COUNT = 0x10, DONE_ATTN = 0x20;
    const UInt16 CMD_SELECT = 0xC1;

    private Stream _stream;
    private String _dataDir;
    private String _database;
    private SqliteConnection _db;
    private MemoryStream _out = new MemoryStream();
    private BinaryWriter _w;

    public TdsSession(Stream stream, String dataDir) {
      _stream = stream;
      _dataDir = dataDir;
      _w = new BinaryWriter(_out);
    }

    public void Run() {
      try {
        while(true) {
          Byte type;
          Byte[] msg = ReadMessage(out type);
          switch(type) {
            case 0x12: PreLogin(); break;
            case 0x10: Login(msg); break;
            case 0x01: Batch(msg); break;
            case 0x03: Rpc(msg); break;
            case 0x06: Done(DONE, DONE_ATTN, 0, 0); break;
            default: throw new IOException("unsupported TDS packet type " + type);
          }
          Flush();
        }
      } finally {
        if(_db != null)
          _db.Dispose();
      }
    }

    // A message is one or more packets, the last with the EOM status bit
    private Byte[] ReadMessage(out Byte type) {
      MemoryStream msg = new MemoryStream();
      Byte[] header = new Byte[8];
      do {
        _stream.ReadExactly(header);
        Byte[] body = new Byte[(header[2] << 8 | header[3]) - 8];
        _stream.ReadExactly(body);
        msg.Write(body);
      } while((header[1] & 0x01) == 0);
      type = header[0];
      return msg.ToArray();
    }

    private void Flush() {
      Byte[] data = _out.ToArray();
      _out.SetLength(0);
      Int32 pos = 0;
      Byte packetId = 1;
      do {
        Int32 n = Math.Min(4096 - 8, data.Length - pos);
        Byte status = (Byte)(pos + n == data.Length ? 1 : 0);
        _stream.Write(new Byte[] { 0x04, status, (Byte)((n + 8) >> 8), (Byte)(n + 8), 0, 0, packetId++, 0 });
        _stream.Write(data, pos, n);
        pos += n;
      } while(pos < data.Length);
    }

    private void PreLogin() {
      // VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported), terminator
      _w.Write(new Byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0x03, 0xE8, 0, 0, 0x02 });
    }

    private void Login(Byte[] msg) {
      // Only the database name is read from the login message, and user and password are not
      // checked, unlike SQL Server. A login that names no database looks for a file called ".db"
      // and fails, where SQL Server would use the login's default database.
      _database = Encoding.Unicode.GetString(msg, BitConverter.ToUInt16(msg, 68), BitConverter.ToUInt16(msg, 70) * 2);
      String file = Path.Combine(_dataDir, _database + ".db");
      if(!File.Exists(file)) {
        Error(4060, String.Format("Cannot open database \"{0}\" requested by the login. The login failed.", _database));
        Done(DONE, DONE_ERROR, 0, 0);
        return;
      }

      _db = new SqliteConnection("Data Source=" + file + ";Mode=ReadWrite;Foreign Keys=True");
      _db.Open();
      _db.CreateFunction("quotename", (String name) => "[" + name.Replace("]", "]]") + "]");
      // every table is in dbo, schema 1
      _db.CreateFunction("schema_name", (Int64 id) => "dbo");

      Token(0xAD, w => {
        w.Write((Byte)1);
        w.Write(new Byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(w, "Microsoft SQL Server");
        w.Write(new Byte[] { 16, 0, 0x03, 0xE8 });
      });
      Token(0xE3, w => { w.Write((Byte)1); BVarChar(w, _database); BVarChar(w, "master"); });
      Token(0xE3, w => { w.Write((Byte)7); w.Write((Byte)Collation.Length); w.Write(Collation); w.Write((Byte)0); });
      Token(0xE3, w => { w.Write((Byte)4); BVarChar(w, "4096"); BVarChar(w, "4096"); });
      Done(DONE, 0, 0, 0);
    }

    private void Batch(Byte[] msg) {
      // The ALL_HEADERS block is skipped by its total length, and nothing in it is used.
      Int32 headers = BitConverter.ToInt32(msg, 0);
      Execute(Encoding.Unicode.GetString(msg, headers, msg.Length - headers), new List<SqliteParameter>(), DONE);
    }

    // sp_executesql: the statement, its parameter declarations, then the parameters
    private void Rpc(Byte[] msg) {
      // The procedure name or id is skipped unchecked, so every RPC runs as sp_executesql, whereas
      // SQL Server calls the procedure it names; the two bytes after it are the option flags.
      Int32 pos = BitConverter.ToInt32(msg, 0);
      pos += BitConverter.ToUInt16(msg, pos) == 0xFFFF ? 4 : 2 + BitConverter.ToUInt16(msg, pos) * 2;
      pos += 2;
      List<SqliteParameter> ps = new List<SqliteParameter>();
      while(pos < msg.Length) {
        String name = Encoding.Unicode.GetString(msg, pos + 1, msg[pos] * 2);
        pos += 1 + msg[pos] * 2 + 1;
        ps.Add(new SqliteParameter(name, ReadValue(msg, ref pos) ?? DBNull.Value));
      }

      Execute((String)ps[0].Value, ps.Skip(2).ToList(), DONEINPROC);
      _w.Write((Byte)0x79);
      _w.Write(0);
      Done(DONEPROC, 0, 0, 0);
    }

    private static Object ReadValue(Byte[] msg, ref Int32 pos) {
      Byte type = msg[pos++];
      switch(type) {
        case 0x26:    // INTN
        case 0x68: {  // BITN
            Int32 n = msg[pos + 1];
            pos += 2 + n;
            switch(n) {
              case 0: return null;
              case 1: return msg[pos - 1];
              case 2: return BitConverter.ToInt16(msg, pos - 2);
              case 4: return BitConverter.ToInt32(msg, pos - 4);
              default: return BitConverter.ToInt64(msg, pos - 8);
            }
          }

        case 0xE7: {  // NVARCHAR, then collation
            UInt16 max = BitConverter.ToUInt16(msg, pos);
            pos += 7;
            if(max != 0xFFFF) {
              UInt16 len = BitConverter.ToUInt16(msg, pos);
              pos += 2;
              if(len == 0xFFFF)
                return null;
              pos += len;
              return Encoding.Unicode.GetString(msg, pos - len, len);
            }

            // nvarchar(max): total length, then chunks up to a zero-length one
            UInt64 total = BitConverter.ToUInt64(msg, pos);
            pos += 8;
            if(total == UInt64.MaxValue)
              return null;
            StringBuilder sb = new StringBuilder();
            for(Int32 chunk = BitConverter.ToInt32(msg, pos); chunk > 0; chunk = BitConverter.ToInt32(msg, pos)) {
              sb.Append(Encoding.Unicode.GetString(msg, pos + 4, chunk));
              pos += 4 + chunk;
            }
            pos += 4;
            return sb.ToString();
          }

        default:
          throw new IOException("unsupported parameter type " + type);
      }
    }

    private void Execute(String sql, List<SqliteParameter> ps, Byte doneToken) {
      UInt16 more = (UInt16)(doneToken == DONE ? 0 : DONE_MORE);
      try {
        if(TSql.AlterTable(_db, _database, sql)) {
          Done(doneToken, more, 0, 0);
          return;
        }

        using(SqliteCommand cmd = _db.CreateCommand()) {
          cmd.CommandText = TSql.ToSqlite(sql);
          cmd.Parameters.AddRange(ps);
          using(SqliteDataReader rd = cmd.ExecuteReader()) {
            if(rd.FieldCount == 0)
              Done(doneToken, (UInt16)(more | DONE_COUNT), 0, rd.RecordsAffected);
            else
              Done(doneToken, (UInt16)(more | DONE_COUNT), CMD_SELECT, Rows(rd));
          }
        }
      } catch(SqliteException ex) {
        // Every SQLite error is reported as number 50000 with state 1 and severity 16, instead of
        // the distinct error numbers SQL Server gives.
        Error(50000, ex.Message);
        Done(doneToken, (UInt16)(more | DONE_ERROR), 0, 0);
      }
    }

    // COLMETADATA and a ROW each: integers as bigint, reals as float, the rest as nvarchar(max)
    private Int32 Rows(SqliteDataReader rd) {
      List<Object[]> rows = new List<Object[]>();
      while(rd.Read()) {
        Object[] row = new Object[rd.FieldCount];
        rd.GetValues(row);
        rows.Add(row);
      }

      Byte[] types = new Byte[rd.FieldCount];
      _w.Write((Byte)0x81);
      _w.Write((UInt16)types.Length);
      for(Int32 i = 0; i < types.Length; i++) {
        // A column's type is taken from its values, not from its declared type. A smallint column
        // comes back as bigint, and a column holding 1 and 2.5 comes back as float. A column of an
        // empty result comes back as bigint, because All holds when there are no rows. SQL Server
        // reports the declared type.
        if(rows.All(r => r[i] is Int64 || r[i] is DBNull))
          types[i] = 0x26;
        else if(rows.All(r => r[i] is Double || r[i] is Int64 || r[i] is DBNull))
          types[i] = 0x6D;
        else
          types[i] = 0xE7;

        _w.Write(0);
        _w.Write((UInt16)0x0001);
        _w.Write(types[i]);
        if(types[i] == 0xE7) {
          _w.Write((UInt16)0xFFFF);
          _w.Write(Collation);
        } else
          _w.Write((Byte)8);
        BVarChar(_w, rd.GetName(i));
      }

      foreach(Object[] row in rows) {
        _w.Write((Byte)0xD1);
        for(Int32 i = 0; i < types.Length; i++) {
          if(types[i] == 0xE7) {
            if(row[i] is DBNull) {
              _w.Write(UInt64.MaxValue);
              continue;
            }
            Byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
            _w.Write((UInt64)text.Length);
            if(text.Length > 0) {
              _w.Write(text.Length);
              _w.Write(text);
            }
            _w.Write(0);
          } else if(row[i] is DBNull)
            _w.Write((Byte)0);
          else {
            _w.Write((Byte)8);
            if(types[i] == 0x26)
              _w.Write((Int64)row[i]);
            else
              _w.Write(Convert.ToDouble(row[i]));
          }
        }
      }
      return rows.Count;
    }

    private void Error(Int32 number, String message) {
      Token(0xAA, w => {
        w.Write(number);
        w.Write((Byte)1);
        w.Write((Byte)16);
        w.Write((UInt16)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(w, "SqlServer");
        BVarChar(w, "");
        w.Write(1);
      });
    }

    private void Done(Byte token, UInt16 status, UInt16 curCmd, Int64 count) {
      _w.Write(token);
      _w.Write(status);
      _w.Write(curCmd);
      _w.Write(count);
    }

    // A token with its 2-byte length
    private void Token(Byte token, Action<BinaryWriter> write) {
      MemoryStream data = new MemoryStream();
      write(new BinaryWriter(data));
      _w.Write(token);
      _w.Write((UInt16)data.Length);
      _w.Write(data.ToArray());
    }

    private static void BVarChar(BinaryWriter w, String value) {
      w.Write((Byte)value.Length);
      w.Write(Encoding.Unicode.GetBytes(value));
    }
  }
}
