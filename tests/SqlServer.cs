using System;
using System.Diagnostics;
using System.IO;
using Microsoft.SharePoint;

namespace TALNEDOR.Tests
{
    /// <summary>Test helper: the SQL Server stand-in started on a free port with a fresh data folder; SPHost.SqlServer points at it.</summary>
    public sealed class SqlServer : IDisposable
    {
        private readonly Process _server;
        public readonly string Address;

        public SqlServer()
        {
            int port = TestFarm.FreePort();
            string data = Path.Combine(Path.GetTempPath(), "talnedor-sql-" + port);
            string dll = Path.Combine(TestFarm.Root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServerStandIn.dll");
            _server = Process.Start(new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} \"{2}\" {3}", dll, port, data, Process.GetCurrentProcess().Id)) { UseShellExecute = false });
            Address = "127.0.0.1," + port;
            TestFarm.WaitForPort(port, 15, "The SQL Server stand-in");
        }

        /// <summary>The example farm over a fresh hive, using this server, inside a request signed in as EXAMPLE\admin.</summary>
        public void ExampleFarm()
        {
            TestFarm.Example();
            SPHost.SqlServer = Address;
            TestFarm.Request("http://127.0.0.1/");
        }

        /// <summary>The example farm with a new, empty index database provisioned as the setup page does it.</summary>
        public TALNEDOR.SharePointObjects.SharePointObjectsDatabase ExampleDatabase()
        {
            ExampleFarm();
            var database = TALNEDOR.SharePointObjects.SharePointObjectsDatabase.Create();
            if (database.Exists)
            {
                database.Unprovision();
            }
            database.Update();
            database.Provision();
            return database;
        }

        public void Dispose()
        {
            if (!_server.HasExited)
            {
                _server.Kill();
            }
        }
    }
}
