// Stand-in for SQL Server (SQL Server is a server these machines lack): listens on 127.0.0.1 at
// the port given and keeps one SQLite file per database in the folder given; with a process id,
// it stops when that process ends.
//   dotnet SqlServerStandIn.dll PORT DATAFOLDER [PARENTPID]
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts loopback connections, one background thread each, answers pre-login and login
    /// itself, and passes batches and RPC calls to Engine, writing back its Outcome or error as one
    /// reply.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 2)
            {
                int parent = int.Parse(args[2]);
                new Thread(() =>
                {
                    while (true)
                    {
                        Thread.Sleep(1000);
                        try { if (System.Diagnostics.Process.GetProcessById(parent).HasExited) Environment.Exit(0); }
                        catch (ArgumentException) { Environment.Exit(0); }
                    }
                }) { IsBackground = true }.Start();
            }
            var engine = new Engine(args[1]);
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    listener.Start();
                    break;
                }
                catch (SocketException) when (attempt < 20)
                {
                    Thread.Sleep(500); // a stand-in of an earlier run may still be stopping
                }
            }
            Console.WriteLine("SQL Server stand-in on 127.0.0.1,{0}, data in {1}", args[0], args[1]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(engine, client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(Engine engine, TcpClient client)
        {
            using (client)
            {
                var tds = new TdsStream(client.GetStream());
                string database = "master";
                try
                {
                    PacketType type;
                    byte[] payload;
                    while (tds.ReadMessage(out type, out payload))
                    {
                        switch (type)
                        {
                            case PacketType.PreLogin:
                                tds.WriteMessage(TdsWriter.PreLoginReply());
                                break;
                            case PacketType.Login7:
                                tds.PacketSize = BitConverter.ToInt32(payload, 8);
                                int offset = BitConverter.ToUInt16(payload, 68), length = BitConverter.ToUInt16(payload, 70);
                                // Any user name and password is accepted, where SQL Server checks
                                // them and can refuse with error 18456.
                                if (length > 0) database = Encoding.Unicode.GetString(payload, offset, length * 2);
                                var login = new TdsWriter();
                                login.LoginAck(database, tds.PacketSize);
                                tds.WriteMessage(login.ToArray());
                                break;
                            case PacketType.SqlBatch:
                                {
                                    var reader = new TdsReader(payload, 0);
                                    reader.SkipAllHeaders();
                                    string sql = Encoding.Unicode.GetString(payload, reader.Position, payload.Length - reader.Position);
                                    tds.WriteMessage(Reply(() => engine.Batch(database, sql), false));
                                    break;
                                }
                            case PacketType.Rpc:
                                {
                                    var reader = new TdsReader(payload, 0);
                                    reader.SkipAllHeaders();
                                    ushort nameLength = reader.UShort();
                                    string procedure = nameLength == 0xFFFF ? ProcedureById(reader.UShort()) : reader.Unicode(nameLength);
                                    reader.UShort(); // option flags
                                    var parameters = new List<KeyValuePair<string, object>>();
                                    while (!reader.AtEnd)
                                    {
                                        parameters.Add(reader.Parameter());
                                    }
                                    tds.WriteMessage(Reply(() => engine.Call(database, procedure, parameters), true));
                                    break;
                                }
                            case PacketType.Attention:
                                var attention = new TdsWriter();
                                attention.Done(0xFD, 0x20, 0, null);
                                tds.WriteMessage(attention.ToArray());
                                break;
                            // Other requests, transaction manager requests among them, get a bare
                            // DONE and change nothing, where SQL Server would run them.
                            default:
                                var done = new TdsWriter();
                                done.Done(0xFD, 0, 0, null);
                                tds.WriteMessage(done.ToArray());
                                break;
                        }
                    }
                }
                catch (Exception ex) when (ex is System.IO.IOException || ex is SocketException)
                {
                }
            }
        }

        private static string ProcedureById(int id)
        {
            switch (id)
            {
                case 10: return "sp_executesql";
                default: throw new NotSupportedException("Procedure id " + id + " is not supported by the SQL Server stand-in.");
            }
        }

        /// <summary>The reply's tokens: each result set and the rows affected, or the error; RPC replies close with a return status and DONEPROC.</summary>
        private static byte[] Reply(Func<Outcome> run, bool rpc)
        {
            var writer = new TdsWriter();
            byte inner = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                Outcome outcome = run();
                foreach (ResultSet result in outcome.Results)
                {
                    writer.Result(result);
                    writer.Done(inner, 0x01, 0xC1, result.Rows.Count);
                }
                if (rpc)
                {
                    if (outcome.RowsAffected.HasValue) writer.Done(inner, 0x01, 0xC3, outcome.RowsAffected);
                    // The return status is always 0 and output parameters are never sent, unlike
                    // SQL Server, which reports RETURN and OUTPUT values.
                    writer.ReturnStatus(0);
                    writer.Done(0xFE, 0, 0, null);
                }
                else
                {
                    writer.Done(0xFD, 0, 0xC3, outcome.RowsAffected);
                }
            }
            catch (Exception ex)
            {
                writer = new TdsWriter();
                // SQLite errors appear as 50000 plus SQLite's code, not as SQL Server's numbers.
                writer.Error(ex is StandInException ? ((StandInException)ex).Number : ex is SqliteException ? 50000 + ((SqliteException)ex).SqliteErrorCode : 50000, ex.Message);
                writer.Done(rpc ? (byte)0xFE : (byte)0xFD, 0x02, 0, null);
            }
            return writer.ToArray();
        }
    }
}
