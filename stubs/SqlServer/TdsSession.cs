// One client connection of the SQL Server stand-in (see Program.cs): reads TDS requests (MS-TDS)
// and answers them from its own SQLite connection. One SQLite transaction per client connection.
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

sealed class TdsSession
{
    // Packet types.
    const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, PreLogin = 18;
    // Tokens.
    const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, ReturnStatus = 0x79,
        EnvChange = 0xE3, LoginAck = 0xAD, Error = 0xAA;
    // DONE status bits.
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    // TYPE_INFO types.
    const byte IntN = 0x26, FltN = 0x6D, BitN = 0x68, DateTimeN = 0x6F, NVarChar = 0xE7;
    // bigint: sent as INTN of length 8.
    const byte BigInt = 0x7F;
    // Latin1_General, case-insensitive: SqlClient needs a default collation before it sends strings.
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly SqliteConnection db;
    readonly MemoryStream output = new MemoryStream();
    int packetSize = 4096;
    byte packetId;
    bool inTransaction;
    long transactionId;

    public TdsSession(TcpClient client, string connectionString)
    {
        this.client = client;
        stream = client.GetStream();
        db = new SqliteConnection(connectionString);
    }

    public void Run()
    {
        try
        {
            db.Open();
            while (ReadMessage(out byte type, out byte status, out byte[] data))
            {
                // RESETCONNECTION (0x08, or 0x10 to keep the transaction): a pooled connection
                // is reused, and what the last user left open ends here.
                if ((status & 0x08) != 0 && inTransaction)
                {
                    // Only an open transaction is rolled back here, whereas SQL Server's
                    // connection reset also clears the session's other state, such as SET options
                    // and temporary tables.
                    Sql("ROLLBACK");
                    inTransaction = false;
                }
                switch (type)
                {
                    case PreLogin: WritePreLogin(); break;
                    case Login7: WriteLogin(data); break;
                    case SqlBatch: Execute(Encoding.Unicode.GetString(data, AllHeadersLength(data), data.Length - AllHeadersLength(data)), null); break;
                    case Rpc: ExecuteRpc(new Reader(data, AllHeadersLength(data))); break;
                    case TransactionManager: ManageTransaction(new Reader(data, AllHeadersLength(data))); break;
                    case Attention: WriteDone(Done, DoneAttn, 0, 0); break;
                    default: throw new InvalidDataException("TDS packet type " + type + " is not served");
                }
                Flush();
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("connection closed: " + e.Message);
        }
        finally
        {
            db.Dispose();
            client.Close();
        }
    }

    // ---- requests ----

    bool ReadMessage(out byte type, out byte status, out byte[] data)
    {
        var message = new MemoryStream();
        byte[] header = new byte[8];
        type = status = 0;
        do
        {
            if (!ReadExactly(header, 8))
            {
                data = null;
                return false;
            }
            type = header[0];
            if (message.Length == 0)
                status = header[1];
            byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
            if (!ReadExactly(body, body.Length))
                throw new IOException("connection closed inside a packet");
            message.Write(body, 0, body.Length);
        } while ((header[1] & 0x01) == 0);
        data = message.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer, int count)
    {
        for (int read = 0, n; read < count; read += n)
            if ((n = stream.Read(buffer, read, count - read)) == 0)
                return false;
        return true;
    }

    // SQL batches, RPCs and transaction requests start with ALL_HEADERS, its total length first.
    static int AllHeadersLength(byte[] data) => BitConverter.ToInt32(data, 0);

    void WritePreLogin()
    {
        // Options VERSION, ENCRYPTION, INSTOPT, MARS, then the terminator; offsets from the start.
        byte[] table = { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF };
        output.Write(table);
        output.Write(new byte[] { 11, 0, 0, 0, 0, 0 }); // version 11.0
        output.WriteByte(2); // ENCRYPT_NOT_SUP: no TLS
        output.WriteByte(0); // default instance
        output.WriteByte(0); // no MARS
    }

    /// <summary>
    /// Any login name and password are accepted, and whatever database the client names is reported
    /// as current without a check, whereas SQL Server refuses unknown logins and databases.
    /// </summary>
    void WriteLogin(byte[] login)
    {
        packetSize = BitConverter.ToInt32(login, 8);
        int databaseOffset = BitConverter.ToUInt16(login, 68), databaseLength = BitConverter.ToUInt16(login, 70);
        string database = Encoding.Unicode.GetString(login, databaseOffset, databaseLength * 2);

        WriteEnvChange(1, BVarChar(database), BVarChar("master"));
        WriteEnvChange(7, Prefixed(Collation), new byte[] { 0 });
        WriteEnvChange(4, BVarChar(packetSize.ToString()), BVarChar("4096"));

        var ack = new MemoryStream();
        ack.WriteByte(1); // SQL_TSQL
        ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
        ack.Write(BVarChar("SQL Server stand-in"));
        // The server version is fixed at 11.0 here, where SQL Server reports its own build.
        ack.Write(new byte[] { 11, 0, 0, 0 });
        output.WriteByte(LoginAck);
        WriteUInt16((ushort)ack.Length);
        output.Write(ack.ToArray());
        WriteDone(Done, 0, 0, 0);
    }

    void ExecuteRpc(Reader r)
    {
        ushort nameLength = r.UInt16();
        if (nameLength != 0xFFFF || r.UInt16() != 10)
            throw new InvalidDataException("only sp_executesql is served");
        r.UInt16(); // option flags
        string statement = null;
        var parameters = new List<SqliteParameter>();
        for (int i = 0; !r.End; i++)
        {
            string name = r.BVarChar();
            r.Byte(); // status flags
            object value = r.Value();
            // Parameters are bound by name only, and the declaration list is dropped, so no value
            // is converted to its declared type as SQL Server would do.
            if (i == 0)
                statement = (string)value;
            else if (i > 1) // the second is the declaration list
                parameters.Add(new SqliteParameter(name, value ?? DBNull.Value));
        }
        Execute(statement, parameters);
    }

    void ManageTransaction(Reader r)
    {
        ushort request = r.UInt16();
        if (request == 5) // begin
        {
            // The isolation level and name in a begin request are not read, so every transaction
            // runs under SQLite's own locking, whereas SQL Server applies the requested level.
            Begin();
        }
        else if (request == 7 || request == 8) // commit, rollback
        {
            r.BVarChar();
            bool beginAnother = r.Byte() != 0;
            long ended = transactionId;
            if (inTransaction)
                Sql(request == 7 ? "COMMIT" : "ROLLBACK");
            inTransaction = false;
            WriteEnvChange((byte)(request == 7 ? 9 : 10), new byte[] { 0 }, Prefixed(BitConverter.GetBytes(ended)));
            if (beginAnother)
                Begin();
        }
        else
        {
            throw new InvalidDataException("transaction request " + request + " is not served");
        }
        WriteDone(Done, 0, 0, 0);
    }

    void Begin()
    {
        Sql("BEGIN");
        inTransaction = true;
        WriteEnvChange(8, Prefixed(BitConverter.GetBytes(++transactionId)), new byte[] { 0 });
    }

    void Sql(string sql)
    {
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    // ---- statements and results ----

    void Execute(string sql, List<SqliteParameter> parameters)
    {
        bool rpc = parameters != null;
        byte statementDone = rpc ? DoneInProc : Done;
        ushort final = 0;
        try
        {
            using var cmd = db.CreateCommand();
            Program.Translate(cmd, sql);
            if (rpc)
                cmd.Parameters.AddRange(parameters);
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0)
                    WriteResultSet(reader, statementDone);
            } while (reader.NextResult());
            if (reader.RecordsAffected >= 0)
                WriteDone(statementDone, DoneMore | DoneCount, 0, reader.RecordsAffected);
        }
        catch (Exception e)
        {
            WriteError(e.Message);
            final = DoneError;
        }
        if (rpc)
        {
            output.WriteByte(ReturnStatus);
            output.Write(BitConverter.GetBytes(0));
            WriteDone(DoneProc, final, 0, 0);
        }
        else
        {
            WriteDone(Done, final, 0, 0);
        }
    }

    void WriteResultSet(SqliteDataReader reader, byte doneToken)
    {
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        // Types come from SQLite's declared type names, or from the values for expressions. Any
        // name containing int (smallint and tinyint too) gives int or bigint, and every string
        // gives nvarchar(max), whereas SQL Server reports each column's real type and length.
        var types = new byte[reader.FieldCount];
        output.WriteByte(ColMetadata);
        WriteUInt16((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            types[i] = ColumnType(reader.GetDataTypeName(i).ToLowerInvariant(), rows.Select(row => row[i]).ToList());
            output.Write(BitConverter.GetBytes(0)); // user type
            WriteUInt16(0x0001); // nullable
            output.WriteByte(types[i] == BigInt ? IntN : types[i]);
            if (types[i] == NVarChar)
            {
                WriteUInt16(0xFFFF); // nvarchar(max)
                output.Write(Collation);
            }
            else
            {
                output.WriteByte(types[i] == IntN ? (byte)4 : types[i] == BitN ? (byte)1 : (byte)8);
            }
            output.Write(BVarChar(reader.GetName(i)));
        }
        foreach (object[] row in rows)
        {
            output.WriteByte(Row);
            for (int i = 0; i < row.Length; i++)
                WriteValue(types[i], row[i]);
        }
        WriteDone(doneToken, DoneMore | DoneCount, 0xC1, rows.Count);
    }

    // The TDS type of a column follows its declared type; an expression's follows its values.
    static byte ColumnType(string declared, List<object> values)
    {
        bool wide = values.Any(v => v is long l && (l > int.MaxValue || l < int.MinValue));
        if (declared.Contains("int")) return wide || declared.Contains("big") ? BigInt : IntN;
        if (declared.Contains("float") || declared.Contains("real") || declared.Contains("double")) return FltN;
        if (declared.Contains("bit")) return BitN;
        if (declared.Contains("date") || declared.Contains("time")) return DateTimeN;
        if (declared.Contains("char") || declared.Contains("text")) return NVarChar;
        object first = values.FirstOrDefault(v => v != DBNull.Value);
        return first is long ? (wide ? BigInt : IntN) : first is double ? FltN : NVarChar;
    }

    void WriteValue(byte type, object value)
    {
        if (type == NVarChar)
        {
            if (value == DBNull.Value)
            {
                output.Write(BitConverter.GetBytes(ulong.MaxValue));
                return;
            }
            byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            output.Write(BitConverter.GetBytes((ulong)text.Length));
            if (text.Length > 0)
            {
                output.Write(BitConverter.GetBytes(text.Length));
                output.Write(text);
            }
            output.Write(BitConverter.GetBytes(0)); // PLP terminator
            return;
        }
        if (value == DBNull.Value)
        {
            output.WriteByte(0);
            return;
        }
        byte[] data;
        switch (type)
        {
            case IntN: data = BitConverter.GetBytes(Convert.ToInt32(value)); break;
            case BigInt: data = BitConverter.GetBytes(Convert.ToInt64(value)); break;
            case FltN: data = BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture)); break;
            case BitN: data = new[] { (byte)(Convert.ToInt64(value) != 0 ? 1 : 0) }; break;
            default:
                DateTime date = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                data = BitConverter.GetBytes((date.Date - SqlEpoch).Days)
                    .Concat(BitConverter.GetBytes((int)Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond))).ToArray();
                break;
        }
        output.WriteByte((byte)data.Length);
        output.Write(data);
    }

    void WriteError(string message)
    {
        var body = new MemoryStream();
        body.Write(BitConverter.GetBytes(50000)); // number
        body.WriteByte(1); // state
        body.WriteByte(16); // class: a user error, raised as SqlException
        byte[] text = Encoding.Unicode.GetBytes(message);
        body.Write(BitConverter.GetBytes((ushort)message.Length));
        body.Write(text);
        body.Write(BVarChar("SQL Server stand-in"));
        body.Write(BVarChar(""));
        body.Write(BitConverter.GetBytes(1)); // line
        output.WriteByte(Error);
        WriteUInt16((ushort)body.Length);
        output.Write(body.ToArray());
    }

    // ---- tokens and packets ----

    void WriteDone(byte token, ushort status, ushort command, long count)
    {
        output.WriteByte(token);
        WriteUInt16(status);
        WriteUInt16(command);
        output.Write(BitConverter.GetBytes(count));
    }

    void WriteEnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        output.WriteByte(EnvChange);
        WriteUInt16((ushort)(1 + newValue.Length + oldValue.Length));
        output.WriteByte(type);
        output.Write(newValue);
        output.Write(oldValue);
    }

    void WriteUInt16(ushort value) => output.Write(BitConverter.GetBytes(value));

    static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

    static byte[] Prefixed(byte[] data) => new[] { (byte)data.Length }.Concat(data).ToArray();

    void Flush()
    {
        byte[] data = output.ToArray();
        output.SetLength(0);
        int chunk = packetSize - 8, offset = 0;
        do
        {
            int length = Math.Min(chunk, data.Length - offset);
            bool last = offset + length == data.Length;
            var packet = new byte[length + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((length + 8) >> 8);
            packet[3] = (byte)(length + 8);
            packet[6] = ++packetId;
            Array.Copy(data, offset, packet, 8, length);
            stream.Write(packet, 0, packet.Length);
            offset += length;
        } while (offset < data.Length);
    }

    /// <summary>Reads an RPC's fields: little-endian numbers, B_VARCHAR names, typed values.</summary>
    sealed class Reader
    {
        readonly byte[] data;
        int position;

        public Reader(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        public bool End => position >= data.Length;
        public byte Byte() => data[position++];
        public ushort UInt16() { position += 2; return BitConverter.ToUInt16(data, position - 2); }

        byte[] Bytes(int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, position, result, 0, count);
            position += count;
            return result;
        }

        public string BVarChar() => Encoding.Unicode.GetString(Bytes(Byte() * 2));

        // A parameter's TYPE_INFO and value, as int, float, bit, nvarchar (up to max) or datetime.
        public object Value()
        {
            byte type = Byte();
            if (type == NVarChar)
            {
                ushort maxLength = UInt16();
                position += 5; // collation
                if (maxLength != 0xFFFF)
                {
                    ushort length = UInt16();
                    return length == 0xFFFF ? null : Encoding.Unicode.GetString(Bytes(length));
                }
                ulong total = BitConverter.ToUInt64(Bytes(8), 0);
                if (total == ulong.MaxValue)
                    return null;
                var text = new MemoryStream();
                for (int chunk; (chunk = BitConverter.ToInt32(Bytes(4), 0)) != 0;)
                    text.Write(Bytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            }
            if (type != IntN && type != FltN && type != BitN && type != DateTimeN)
                throw new InvalidDataException("parameter type 0x" + type.ToString("X2") + " is not served");
            Byte(); // maximum length
            byte[] value = Bytes(Byte());
            if (value.Length == 0)
                return null;
            switch (type)
            {
                case IntN: return value.Length == 8 ? BitConverter.ToInt64(value, 0) : value.Length == 4 ? BitConverter.ToInt32(value, 0) : value.Length == 2 ? BitConverter.ToInt16(value, 0) : (long)value[0];
                case FltN: return value.Length == 8 ? BitConverter.ToDouble(value, 0) : BitConverter.ToSingle(value, 0);
                case BitN: return value[0] != 0 ? 1L : 0L;
                default:
                    DateTime date = SqlEpoch.AddDays(BitConverter.ToInt32(value, 0))
                        .AddTicks((long)Math.Round(BitConverter.ToUInt32(value, 4) * (double)TimeSpan.TicksPerSecond / 300));
                    // Datetime parameters reach SQLite as text in this form and compare there as
                    // text, where SQL Server compares them as datetime values.
                    return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
        }
    }
}
