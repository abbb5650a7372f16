// Stand-in for Microsoft SQL Server, which cannot be had here. It listens on 127.0.0.1 at the
// port given, speaks the part of TDS 7.4 that DBAcess uses through System.Data.SqlClient
// (PRELOGIN without encryption, LOGIN7, SQL batches, RPC: sp_executesql and stored procedures),
// and hands every statement to SQLite, which does the real work.
// Usage: SqlServer <port> <database file or :memory:> [T-SQL file run at start ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    static class Program
    {
        static SqliteConnection Db;
        /// <summary>
        /// Procedures live only in this process's memory and are lost when it exits, unlike SQL
        /// Server, which stores them in the database.
        /// </summary>
        static Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        static void Main(string[] args)
        {
            Db = new SqliteConnection("Data Source=" + args[1]);
            Db.Open();
            foreach (string file in args.Skip(2))
                Execute(File.ReadAllText(file), new List<KeyValuePair<string, object>>(), new BinaryWriter(Stream.Null), false);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)).Start();
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                try
                {
                    byte[] header = new byte[8];
                    byte[] message;
                    while ((message = ReadMessage(stream, header)) != null)
                    {
                        int type = header[0];
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(reply);
                        if (type == 0x12)
                            w.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
                        else if (type == 0x10)
                            Login(w);
                        else
                        {
                            lock (Db)
                            {
                                try
                                {
                                    if (type == 0x03)
                                        Rpc(message, w);
                                    else
                                        Execute(Encoding.Unicode.GetString(message, BitConverter.ToInt32(message, 0), message.Length - BitConverter.ToInt32(message, 0)), new List<KeyValuePair<string, object>>(), w, false);
                                }
                                catch (Exception e)
                                {
                                    reply.SetLength(0);
                                    Error(w, e.Message, type == 0x03);
                                }
                            }
                        }
                        Send(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] ReadMessage(Stream stream, byte[] header)
        {
            MemoryStream message = new MemoryStream();
            do
            {
                if (!ReadFull(stream, header))
                    return null;
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadFull(stream, body))
                    return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        static bool ReadFull(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
                if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0)
                    return false;
            return true;
        }

        static void Send(Stream stream, byte[] data)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(4088, data.Length - offset);
                stream.Write(new byte[] { 4, (byte)(offset + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 }, 0, 8);
                stream.Write(data, offset, n);
                offset += n;
            } while (offset < data.Length);
        }

        /// <summary>
        /// Any user name and password are accepted, unlike SQL Server, which checks the login
        /// before answering.
        /// </summary>
        static void Login(BinaryWriter w)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write((byte)7);
            w.Write((byte)5);
            w.Write(Collation);
            w.Write((byte)0);
            string name = "Microsoft SQL Server";
            w.Write((byte)0xAD);
            w.Write((ushort)(10 + name.Length * 2));
            w.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            BVarChar(w, name);
            w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD, 0, 0, 0);
        }

        static void Rpc(byte[] message, BinaryWriter w)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            int nameLength = r.ReadUInt16();
            string name = "sp_executesql";
            if (nameLength == 0xFFFF)
                r.ReadUInt16();
            else
                name = new string(r.ReadChars(nameLength));
            r.ReadUInt16();
            List<KeyValuePair<string, object>> parms = new List<KeyValuePair<string, object>>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string parm = new string(r.ReadChars(r.ReadByte()));
                r.ReadByte();
                parms.Add(new KeyValuePair<string, object>(parm, ReadValue(r)));
            }
            string body;
            if (name == "sp_executesql")
                Execute((string)parms[0].Value, parms.Skip(2).ToList(), w, true);
            else if (Procedures.TryGetValue(Unqualify(name).Trim('[', ']'), out body))
                Execute(body, parms, w, true);
            else
                throw new Exception("Could not find stored procedure '" + name + "'.");
        }

        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0x26 || type == 0x6D)
            {
                r.ReadByte();
                int n = r.ReadByte();
                if (n == 0)
                    return DBNull.Value;
                if (type == 0x6D)
                    return n == 8 ? r.ReadDouble() : r.ReadSingle();
                return n == 8 ? r.ReadInt64() : n == 4 ? r.ReadInt32() : n == 2 ? r.ReadInt16() : r.ReadByte();
            }
            if (type != 0xE7 && type != 0xA5)
                throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported.");
            int max = r.ReadUInt16();
            if (type == 0xE7)
                r.ReadBytes(5);
            byte[] data;
            if (max == 0xFFFF)
            {
                if (r.ReadUInt64() == ulong.MaxValue)
                    return DBNull.Value;
                MemoryStream plp = new MemoryStream();
                for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
                    plp.Write(r.ReadBytes(chunk), 0, chunk);
                data = plp.ToArray();
            }
            else
            {
                int length = r.ReadUInt16();
                if (length == 0xFFFF)
                    return DBNull.Value;
                data = r.ReadBytes(length);
            }
            return type == 0xE7 ? (object)Encoding.Unicode.GetString(data) : data;
        }

        static string Unqualify(string sql)
        {
            return Regex.Replace(sql, @"\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
        }

        // Runs T-SQL on SQLite: CREATE PROCEDURE keeps the body for RPC calls; TOP n becomes LIMIT n.
        static void Execute(string sql, List<KeyValuePair<string, object>> parms, BinaryWriter w, bool rpc)
        {
            Match procedure = Regex.Match(sql, @"^\s*CREATE\s+PROC(EDURE)?\s+(\S+).*?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (procedure.Success)
            {
                Procedures[Unqualify(procedure.Groups[2].Value).Trim('[', ']')] = procedure.Groups[3].Value;
                Done(w, rpc ? 0xFE : 0xFD, 0, 0, 0);
                return;
            }
            sql = Unqualify(sql);
            Match top = Regex.Match(sql, @"\bTOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
            if (top.Success)
                sql = sql.Remove(top.Index, top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
            using (SqliteCommand command = new SqliteCommand(sql, Db))
            {
                foreach (KeyValuePair<string, object> parm in parms)
                    command.Parameters.AddWithValue(parm.Key, parm.Value);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                            Rows(reader, w, rpc);
                    } while (reader.NextResult());
                    Done(w, rpc ? 0xFE : 0xFD, reader.RecordsAffected >= 0 ? 0x10 : 0, 0, reader.RecordsAffected);
                }
            }
        }

        // One result set: column metadata (int, bigint, float, nvarchar(max), varbinary(max)) and rows.
        static void Rows(SqliteDataReader reader, BinaryWriter w, bool rpc)
        {
            int count = reader.FieldCount;
            string[] declared = Enumerable.Range(0, count).Select(i => reader.GetDataTypeName(i).ToUpper()).ToArray();
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                reader.GetValues(row);
                rows.Add(row);
            }
            byte[] types = new byte[count];
            w.Write((byte)0x81);
            w.Write((ushort)count);
            // Each column's type comes from the values stored, not from its declared type. A
            // column that is null in every row goes out as nvarchar(max), where SQL Server would
            // report the declared type.
            for (int i = 0; i < count; i++)
            {
                object sample = rows.Select(row => row[i]).FirstOrDefault(v => v != DBNull.Value);
                if (sample is long)
                    types[i] = (byte)(declared[i].Contains("BIGINT") || rows.Any(row => row[i] is long && (long)row[i] != (int)(long)row[i]) ? 8 : 4);
                else
                    types[i] = (byte)(sample is double ? 0x6D : sample is byte[] ? 0xA5 : 0xE7);
                w.Write(0);
                w.Write((ushort)1);
                if (types[i] == 4 || types[i] == 8)
                    w.Write(new byte[] { 0x26, types[i] });
                else if (types[i] == 0x6D)
                    w.Write(new byte[] { 0x6D, 8 });
                else
                {
                    w.Write(types[i]);
                    w.Write((ushort)0xFFFF);
                    if (types[i] == 0xE7)
                        w.Write(Collation);
                }
                BVarChar(w, reader.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < count; i++)
                {
                    if (types[i] == 4 || types[i] == 8 || types[i] == 0x6D)
                    {
                        w.Write(row[i] == DBNull.Value ? (byte)0 : types[i] == 0x6D ? (byte)8 : types[i]);
                        if (row[i] == DBNull.Value)
                            continue;
                        if (types[i] == 4)
                            w.Write(Convert.ToInt32(row[i]));
                        else if (types[i] == 8)
                            w.Write(Convert.ToInt64(row[i]));
                        else
                            w.Write(Convert.ToDouble(row[i]));
                    }
                    else if (row[i] == DBNull.Value)
                        w.Write(ulong.MaxValue);
                    else
                    {
                        byte[] data = row[i] as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(row[i]));
                        w.Write((ulong)data.Length);
                        if (data.Length > 0)
                        {
                            w.Write(data.Length);
                            w.Write(data);
                        }
                        w.Write(0);
                    }
                }
            }
            Done(w, rpc ? 0xFF : 0xFD, 0x11, 0xC1, rows.Count);
        }

        static void Done(BinaryWriter w, int token, int status, int command, long count)
        {
            w.Write((byte)token);
            w.Write((ushort)status);
            w.Write((ushort)command);
            w.Write(count);
        }

        /// <summary>
        /// Every error goes out as number 50000 with severity 16, whereas SQL Server gives each
        /// error its own number and severity.
        /// </summary>
        static void Error(BinaryWriter w, string message, bool rpc)
        {
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + message.Length * 2));
            w.Write(50000);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write(new byte[] { 0, 0 });
            w.Write(1);
            Done(w, rpc ? 0xFE : 0xFD, 2, 0, 0);
        }

        static void BVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }
    }
}
