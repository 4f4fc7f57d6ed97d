// Stand-in for SQL Server, for tests and tries of Viking.Data.SqlClient where no SQL Server can be had.
// It listens on a loopback port and speaks as much TDS as Mono's managed SqlClient needs:
// PRELOGIN (encryption not supported, so no TLS), LOGIN7 (no check of the login), SQL batches and
// RPC sp_executesql, each SQL text run for real on a SQLite database. No transactions, MARS or attention.
// Usage: dotnet SqlServer.dll PORT DATABASE_FILE
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

public static class Program
{
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    public static void Main(string[] args)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on localhost," + args[0]);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client, args[1])).Start();
        }
    }

    private static void Serve(TcpClient client, string database)
    {
        using (client)
        using (SqliteConnection db = new SqliteConnection("Data Source=" + database))
        {
            db.Open();
            NetworkStream stream = client.GetStream();
            byte type;
            byte[] message;
            while ((message = Receive(stream, out type)) != null)
            {
                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply);
                // Any other packet type, an attention among them, gets no reply at all, whereas
                // SQL Server acknowledges an attention with a DONE token.
                if (type == 0x12) PreLogin(w);
                else if (type == 0x10) Login(w);
                else if (type == 0x01 || type == 0x03) Execute(w, db, message, type == 0x03);
                else continue;
                Send(stream, reply.ToArray());
            }
        }
    }

    private static byte[] Receive(Stream stream, out byte type)
    {
        MemoryStream message = new MemoryStream();
        byte[] header = new byte[8];
        type = 0;
        do
        {
            if (!Fill(stream, header)) return null;
            byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!Fill(stream, body)) return null;
            message.Write(body, 0, body.Length);
            type = header[0];
        } while ((header[1] & 1) == 0);
        return message.ToArray();
    }

    private static bool Fill(Stream stream, byte[] buffer)
    {
        for (int read, count = 0; count < buffer.Length; count += read)
            if ((read = stream.Read(buffer, count, buffer.Length - count)) == 0) return false;
        return true;
    }

    private static void Send(Stream stream, byte[] data)
    {
        int offset = 0;
        do
        {
            int size = Math.Min(4088, data.Length - offset);
            bool last = offset + size == data.Length;
            stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(data, offset, size);
            offset += size;
        } while (offset < data.Length);
    }

    private static void PreLogin(BinaryWriter w)
    {
        // options VERSION (6 bytes at 11) and ENCRYPTION (1 byte at 17), then the terminator
        w.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
    }

    private static void Login(BinaryWriter w)
    {
        // Only the collation change is reported after login, while SQL Server also sends
        // environment changes for the database, language and packet size.
        Token(w, 0xE3, t => { t.Write((byte)7); t.Write((byte)5); t.Write(Collation); t.Write((byte)0); });
        Token(w, 0xAD, t => { t.Write((byte)1); t.Write(new byte[] { 0x74, 0, 0, 0x04 }); Chars(t, "SqlServer stand-in", false); t.Write(new byte[] { 16, 0, 0, 0 }); });
        Done(w, 0xFD, 0, 0);
    }

    private static void Execute(BinaryWriter w, SqliteConnection db, byte[] message, bool rpc)
    {
        try
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
            using (SqliteCommand command = db.CreateCommand())
            {
                if (!rpc) command.CommandText = Encoding.Unicode.GetString(r.ReadBytes(message.Length - (int)r.BaseStream.Position));
                else
                {
                    ushort nameLength = r.ReadUInt16();
                    string procedure = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : "") : new string(r.ReadChars(nameLength));
                    if (procedure != "sp_executesql") throw new NotSupportedException("Only sp_executesql is served, not " + procedure);
                    r.ReadUInt16(); // option flags
                    for (int i = 0; r.BaseStream.Position < message.Length; i++)
                    {
                        string name = new string(r.ReadChars(r.ReadByte()));
                        r.ReadByte(); // status flags
                        object value = ReadValue(r);
                        if (i == 0) command.CommandText = (string)value;
                        else if (i > 1) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                    }
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0) WriteResult(w, reader, rpc);
                    } while (reader.NextResult());
                    Done(w, (byte)(rpc ? 0xFE : 0xFD), (ushort)(reader.RecordsAffected >= 0 ? 0x10 : 0), Math.Max(reader.RecordsAffected, 0));
                }
            }
        }
        catch (Exception e)
        {
            // The error number is SQLite's result code, or 50000 for any other exception, with a
            // fixed class and state, never the number SQL Server would raise for the same fault.
            int number = e is SqliteException ? ((SqliteException)e).SqliteErrorCode : 50000;
            Token(w, 0xAA, t => { t.Write(number); t.Write((byte)1); t.Write((byte)16); Chars(t, e.Message, true); Chars(t, "SqlServer stand-in", false); Chars(t, "", false); t.Write(1); });
            Done(w, (byte)(rpc ? 0xFE : 0xFD), 0x02, 0);
        }
    }

    private static object ReadValue(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0x26 || type == 0x24) // INTN, GUID
        {
            r.ReadByte();
            byte length = r.ReadByte();
            if (length == 0) return null;
            if (type == 0x24) return new Guid(r.ReadBytes(16)).ToString();
            byte[] bytes = new byte[8];
            r.Read(bytes, 0, length);
            return length == 1 ? bytes[0] : length == 2 ? BitConverter.ToInt16(bytes, 0) : length == 4 ? BitConverter.ToInt32(bytes, 0) : BitConverter.ToInt64(bytes, 0);
        }
        if (type != 0xE7) throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not served");
        ushort maxLength = r.ReadUInt16();
        r.ReadBytes(5); // collation
        if (maxLength != 0xFFFF)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(length));
        }
        if (r.ReadUInt64() == ulong.MaxValue) return null; // PLP
        MemoryStream text = new MemoryStream();
        for (int chunk; (chunk = r.ReadInt32()) > 0; ) text.Write(r.ReadBytes(chunk), 0, chunk);
        return Encoding.Unicode.GetString(text.ToArray());
    }

    private static void WriteResult(BinaryWriter w, SqliteDataReader reader, bool rpc)
    {
        List<object[]> rows = new List<object[]>();
        while (reader.Read())
        {
            object[] values = new object[reader.FieldCount];
            reader.GetValues(values);
            rows.Add(values);
        }
        // a column's type is that of its first value that is not null: INTN, FLTN, else NVARCHAR
        byte[] types = new byte[reader.FieldCount];
        w.Write((byte)0x81);
        w.Write((ushort)types.Length);
        for (int i = 0; i < types.Length; i++)
        {
            object first = rows.Find(row => !(row[i] is DBNull))?[i];
            // Dates, decimals, binary data and any other SQL Server types never appear in results:
            // each value that is neither long nor double is sent as NVARCHAR text. A column whose
            // values are all null is also sent as NVARCHAR, since the type comes from the data and
            // not from a declared column type.
            types[i] = first is long ? (byte)0x26 : first is double ? (byte)0x6D : (byte)0xE7;
            w.Write(0);
            w.Write((ushort)1); // nullable
            w.Write(types[i]);
            if (types[i] == 0xE7) { w.Write((ushort)8000); w.Write(Collation); }
            else w.Write((byte)8);
            Chars(w, reader.GetName(i), false);
        }
        foreach (object[] row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                if (row[i] is DBNull) { if (types[i] == 0xE7) w.Write((ushort)0xFFFF); else w.Write((byte)0); }
                else if (types[i] == 0x26) { w.Write((byte)8); w.Write(Convert.ToInt64(row[i])); }
                else if (types[i] == 0x6D) { w.Write((byte)8); w.Write(Convert.ToDouble(row[i])); }
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                }
            }
        }
        Done(w, (byte)(rpc ? 0xFF : 0xFD), 0x11, rows.Count);
    }

    private static void Done(BinaryWriter w, byte token, ushort status, long rowCount)
    {
        w.Write(token);
        w.Write(status);
        w.Write((ushort)0);
        w.Write(rowCount);
    }

    private static void Token(BinaryWriter w, byte token, Action<BinaryWriter> body)
    {
        MemoryStream content = new MemoryStream();
        body(new BinaryWriter(content));
        w.Write(token);
        w.Write((ushort)content.Length);
        w.Write(content.ToArray());
    }

    // B_VARCHAR (a byte of length) or US_VARCHAR (two bytes of length), in UTF-16
    private static void Chars(BinaryWriter w, string text, bool wide)
    {
        if (wide) w.Write((ushort)text.Length);
        else w.Write((byte)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
    }
}
