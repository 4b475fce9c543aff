// Part of the SQL Server stand-in: the TDS wire format (packets, request parsing, response tokens)
// for what a SqlClient sends and reads: pre-login without encryption, login, SQL batches, RPC
// calls, result sets of uniqueidentifier, nvarchar, tinyint, int, bigint, bit, float and datetime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Frames whole messages from packets with 8-byte headers, decodes RPC parameter values into
    /// CLR objects, and encodes login acknowledgements, result sets, DONE, return status and error
    /// tokens that Program writes back through TdsStream.
    /// </summary>
    internal enum PacketType : byte { SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12 }

    internal enum ColumnKind { Guid, NVarChar, TinyInt, SmallInt, Int, BigInt, Bit, Float, DateTime }

    internal sealed class Column
    {
        public string Name;
        public ColumnKind Kind;
    }

    internal sealed class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>Reads whole messages (all packets up to end-of-message) and writes replies in packets.</summary>
    internal sealed class TdsStream
    {
        private readonly NetworkStream _stream;
        public int PacketSize = 4096;

        public TdsStream(NetworkStream stream) { _stream = stream; }

        public bool ReadMessage(out PacketType type, out byte[] payload)
        {
            type = 0;
            payload = null;
            var buffer = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(header, 8))
                {
                    return false;
                }
                type = (PacketType)header[0];
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                {
                    return false;
                }
                buffer.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                {
                    payload = buffer.ToArray();
                    return true;
                }
            }
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        public void WriteMessage(byte[] payload)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(PacketSize - 8, payload.Length - offset);
                bool last = offset + chunk >= payload.Length;
                var packet = new byte[chunk + 8];
                packet[0] = (byte)PacketType.Reply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)((chunk + 8) & 0xFF);
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, chunk);
                _stream.Write(packet, 0, packet.Length);
                offset += chunk;
            }
            while (offset < payload.Length);
            _stream.Flush();
        }
    }

    /// <summary>Reads the values of an RPC request.</summary>
    internal sealed class TdsReader
    {
        private readonly byte[] _data;
        public int Position;

        public TdsReader(byte[] data, int position) { _data = data; Position = position; }

        public bool AtEnd { get { return Position >= _data.Length; } }
        public byte Byte() { return _data[Position++]; }
        public ushort UShort() { ushort v = BitConverter.ToUInt16(_data, Position); Position += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(_data, Position); Position += 4; return v; }
        public byte[] Bytes(int count) { var b = new byte[count]; Buffer.BlockCopy(_data, Position, b, 0, count); Position += count; return b; }
        public string Unicode(int chars) { string s = Encoding.Unicode.GetString(_data, Position, chars * 2); Position += chars * 2; return s; }

        /// <summary>Skips the ALL_HEADERS block that starts batches and RPC requests.</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(_data, Position);
            Position += total;
        }

        /// <summary>Reads one parameter: its name, then its TYPE_INFO and value.</summary>
        public KeyValuePair<string, object> Parameter()
        {
            string name = Unicode(Byte());
            Byte(); // status flags
            return new KeyValuePair<string, object>(name, TypedValue());
        }

        private object TypedValue()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                    {
                        Byte();
                        int length = Byte();
                        switch (length)
                        {
                            case 0: return null;
                            case 1: return (int)Byte();
                            case 2: return (int)(short)UShort();
                            case 4: return Int();
                            default: long v = BitConverter.ToInt64(_data, Position); Position += 8; return v;
                        }
                    }
                case 0x30: return (int)Byte();
                case 0x34: return (int)(short)UShort();
                case 0x38: return Int();
                case 0x7F: { long v = BitConverter.ToInt64(_data, Position); Position += 8; return v; }
                case 0x32: return Byte() != 0;
                case 0x68: // BITN
                    {
                        Byte();
                        return Byte() == 0 ? null : (object)(Byte() != 0);
                    }
                case 0x24: // GUIDN
                    {
                        Byte();
                        return Byte() == 0 ? null : (object)new Guid(Bytes(16));
                    }
                case 0x6D: // FLTN
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        if (length == 4) { float f = BitConverter.ToSingle(_data, Position); Position += 4; return (double)f; }
                        double d = BitConverter.ToDouble(_data, Position); Position += 8; return d;
                    }
                case 0x3E: { double d = BitConverter.ToDouble(_data, Position); Position += 8; return d; }
                case 0x6F: // DATETIMN
                    {
                        Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        if (length == 4)
                        {
                            int days = UShort();
                            int minutes = UShort();
                            return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(minutes);
                        }
                        return ToDateTime(Int(), (uint)Int());
                    }
                case 0x3D: return ToDateTime(Int(), (uint)Int());
                case 0x2A: // DATETIME2N
                    {
                        int scale = Byte();
                        int length = Byte();
                        if (length == 0) return null;
                        byte[] raw = Bytes(length);
                        long time = 0;
                        for (int i = length - 4; i >= 0; i--) time = (time << 8) | raw[i];
                        int day = raw[length - 3] | (raw[length - 2] << 8) | (raw[length - 1] << 16);
                        return new DateTime(1, 1, 1).AddDays(day).AddTicks(time * (long)Math.Pow(10, 7 - scale));
                    }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA7: // VARCHAR
                case 0xAF: // CHAR
                    {
                        ushort max = UShort();
                        Bytes(5); // collation
                        // VARCHAR and CHAR values are decoded as Latin-1 whatever the collation
                        // bytes say, whereas SQL Server uses the code page of the collation that
                        // was sent.
                        Encoding encoding = type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.Latin1;
                        byte[] bytes = max == 0xFFFF ? Plp() : Short();
                        return bytes == null ? null : encoding.GetString(bytes);
                    }
                case 0xA5: // BIGVARBIN
                case 0xAD: // BIGBINARY
                    {
                        ushort max = UShort();
                        return max == 0xFFFF ? Plp() : Short();
                    }
                default:
                    // Types outside this list, such as decimal, money, date, time and table-valued
                    // parameters, fail here, while SQL Server accepts them.
                    throw new NotSupportedException(string.Format("Parameter type 0x{0:X2} is not supported by the SQL Server stand-in.", type));
            }
        }

        private byte[] Short()
        {
            ushort length = UShort();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(_data, Position);
            Position += 8;
            if (total == ulong.MaxValue) return null;
            var result = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0) break;
                result.Write(Bytes(chunk), 0, chunk);
            }
            return result.ToArray();
        }

        private static DateTime ToDateTime(int days, uint ticks300)
        {
            return new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks300 * 10 / 3.0));
        }
    }

    /// <summary>Builds a reply's token stream.</summary>
    internal sealed class TdsWriter
    {
        private readonly MemoryStream _buffer = new MemoryStream();
        private readonly BinaryWriter _w;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        public TdsWriter() { _w = new BinaryWriter(_buffer, Encoding.Unicode); }

        public byte[] ToArray() { return _buffer.ToArray(); }

        private void BVarChar(string s) { _w.Write((byte)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { _w.Write((ushort)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

        public void LoginAck(string database, int packetSize)
        {
            EnvChange(1, database, "master");
            _w.Write((byte)0xE3);
            _w.Write((ushort)(1 + 1 + 5 + 1));
            _w.Write((byte)7);
            _w.Write((byte)5);
            _w.Write(Collation);
            _w.Write((byte)0);
            EnvChange(4, packetSize.ToString(), "4096");
            string program = "SQL Server stand-in";
            _w.Write((byte)0xAD);
            _w.Write((ushort)(1 + 4 + 1 + program.Length * 2 + 4));
            _w.Write((byte)1);
            _w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(program);
            _w.Write(new byte[] { 16, 0, 0, 0 });
            Done(0xFD, 0, 0, null);
        }

        private void EnvChange(byte type, string newValue, string oldValue)
        {
            _w.Write((byte)0xE3);
            _w.Write((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
            _w.Write(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        /// <summary>A DONE, DONEPROC or DONEINPROC token; rowCount null leaves the count flag off.</summary>
        public void Done(byte token, ushort status, ushort command, long? rowCount)
        {
            _w.Write(token);
            _w.Write((ushort)(status | (rowCount.HasValue ? 0x10 : 0)));
            _w.Write(command);
            _w.Write(rowCount ?? 0L);
        }

        public void ReturnStatus(int value)
        {
            _w.Write((byte)0x79);
            _w.Write(value);
        }

        public void Error(int number, string message)
        {
            const string server = "standin";
            _w.Write((byte)0xAA);
            _w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
            _w.Write(number);
            _w.Write((byte)1);
            _w.Write((byte)16);
            UsVarChar(message);
            BVarChar(server);
            _w.Write((byte)0);
            _w.Write(1);
        }

        public void Result(ResultSet result)
        {
            _w.Write((byte)0x81);
            _w.Write((ushort)result.Columns.Count);
            foreach (Column column in result.Columns)
            {
                _w.Write(0); // user type
                // Every column is described as nullable, whatever the source column allows, unlike
                // SQL Server, which reports each column's real nullability.
                _w.Write((ushort)0x0009); // nullable, updatable unknown
                switch (column.Kind)
                {
                    case ColumnKind.Guid: _w.Write((byte)0x24); _w.Write((byte)16); break;
                    // Each text column is declared with a maximum of 8000 bytes, and Value cuts
                    // longer text to that length, while SQL Server would send nvarchar(max) text
                    // in PLP form without cutting it.
                    case ColumnKind.NVarChar: _w.Write((byte)0xE7); _w.Write((ushort)8000); _w.Write(Collation); break;
                    case ColumnKind.TinyInt: _w.Write((byte)0x26); _w.Write((byte)1); break;
                    case ColumnKind.SmallInt: _w.Write((byte)0x26); _w.Write((byte)2); break;
                    case ColumnKind.Int: _w.Write((byte)0x26); _w.Write((byte)4); break;
                    case ColumnKind.BigInt: _w.Write((byte)0x26); _w.Write((byte)8); break;
                    case ColumnKind.Bit: _w.Write((byte)0x68); _w.Write((byte)1); break;
                    case ColumnKind.Float: _w.Write((byte)0x6D); _w.Write((byte)8); break;
                    case ColumnKind.DateTime: _w.Write((byte)0x6F); _w.Write((byte)8); break;
                }
                BVarChar(column.Name);
            }
            foreach (object[] row in result.Rows)
            {
                _w.Write((byte)0xD1);
                for (int i = 0; i < row.Length; i++)
                {
                    Value(result.Columns[i].Kind, row[i]);
                }
            }
        }

        private void Value(ColumnKind kind, object value)
        {
            if (value == null)
            {
                if (kind == ColumnKind.NVarChar) _w.Write((ushort)0xFFFF);
                else _w.Write((byte)0);
                return;
            }
            switch (kind)
            {
                case ColumnKind.Guid: _w.Write((byte)16); _w.Write(((Guid)value).ToByteArray()); break;
                case ColumnKind.NVarChar:
                    byte[] text = Encoding.Unicode.GetBytes(value.ToString());
                    if (text.Length > 8000) Array.Resize(ref text, 8000);
                    _w.Write((ushort)text.Length);
                    _w.Write(text);
                    break;
                case ColumnKind.TinyInt: _w.Write((byte)1); _w.Write(Convert.ToByte(value)); break;
                case ColumnKind.SmallInt: _w.Write((byte)2); _w.Write(Convert.ToInt16(value)); break;
                case ColumnKind.Int: _w.Write((byte)4); _w.Write(Convert.ToInt32(value)); break;
                case ColumnKind.BigInt: _w.Write((byte)8); _w.Write(Convert.ToInt64(value)); break;
                case ColumnKind.Bit: _w.Write((byte)1); _w.Write((byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
                case ColumnKind.Float: _w.Write((byte)8); _w.Write(Convert.ToDouble(value)); break;
                case ColumnKind.DateTime:
                    var date = (DateTime)value;
                    TimeSpan since = date - new DateTime(1900, 1, 1);
                    _w.Write((byte)8);
                    _w.Write((int)Math.Floor(since.TotalDays));
                    _w.Write((uint)Math.Round((date - date.Date).TotalMilliseconds * 3 / 10));
                    break;
            }
        }

        /// <summary>The pre-login reply: version, no encryption, instance ok, no thread id, no MARS.</summary>
        public static byte[] PreLoginReply()
        {
            // Encryption is answered as not supported, so a client that requires encryption cannot
            // connect, whereas SQL Server can negotiate TLS.
            var options = new List<byte[]> { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[0], new byte[] { 0x00 } };
            var reply = new MemoryStream();
            int offset = options.Count * 5 + 1;
            for (int i = 0; i < options.Count; i++)
            {
                reply.WriteByte((byte)i);
                reply.WriteByte((byte)(offset >> 8));
                reply.WriteByte((byte)offset);
                reply.WriteByte((byte)(options[i].Length >> 8));
                reply.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            reply.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                reply.Write(option, 0, option.Length);
            }
            return reply.ToArray();
        }
    }
}
