using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALNEDOR.Tests
{
    /// <summary>Test helper: the checkout's folders, and a fresh hive and farm as the example lays them out.</summary>
    public static class TestFarm
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "TALNEDOR.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        /// <summary>A temporary hive: example/hive plus every part's TEMPLATE folder; SPHost.HiveFolder points at it.</summary>
        public static string NewHive()
        {
            string hive = Path.Combine(Path.GetTempPath(), "talnedor-hive-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, "example", "hive"), hive);
            foreach (string part in Directory.GetDirectories(Root, "00*"))
            {
                if (Directory.Exists(Path.Combine(part, "TEMPLATE")))
                {
                    Copy(Path.Combine(part, "TEMPLATE"), Path.Combine(hive, "TEMPLATE"));
                }
            }
            SPHost.HiveFolder = hive;
            return hive;
        }

        /// <summary>The example farm (example/farm.xml) over a fresh hive.</summary>
        public static SPFarm Example()
        {
            NewHive();
            SPHost.CurrentUserLogin = "EXAMPLE\\admin";
            return SPHost.LoadFarm(Path.Combine(Root, "example", "farm.xml"), 0);
        }

        /// <summary>Makes the current request one for the URL, signed in as EXAMPLE\admin (SPContext follows it).</summary>
        public static void Request(string url)
        {
            // Under Mono the first request context switches this process's configuration to the web
            // configuration system, which fails outside a web application; the test keeps its own.
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object configuration = configSystem.GetValue(null);
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, url, string.Empty), new HttpResponse(TextWriter.Null));
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity("EXAMPLE\\admin"), new string[0]);
            configSystem.SetValue(null, configuration);
        }

        /// <summary>A port of this machine that nothing listens on now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Waits until a server listens on the port; fails when none does within the seconds given.</summary>
        public static void WaitForPort(int port, int seconds, string server)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(250))
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException(server + " did not start.");
        }

        public static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }
    }
}
