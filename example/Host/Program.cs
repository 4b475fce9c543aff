// The example's web host: an HttpListener on 127.0.0.1 that hands each request to ASP.NET in the
// site's application domain (Debian's xsp4 does not start under Mono 6.8 here).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Example.Host
{
    /// <summary>
    /// Main turns each HttpListener request into plain arrays and hands them to a Worker in the
    /// site's application domain. There a Request feeds them to HttpRuntime and collects the
    /// response into a Reply, which Serve copies back onto the listener's response.
    /// </summary>
    public static class Program
    {
        /// <summary>Example.Host.exe PORT SITEFOLDER</summary>
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string site = Path.GetFullPath(args[1]);
            // Creates a new application domain rooted at the site folder and returns a proxy to a
            // Worker living in it. The Worker type must be loadable from that site's bin folder.
            var worker = (Worker)ApplicationHost.CreateApplicationHost(typeof(Worker), "/", site);
            var listener = new HttpListener();
            // Both prefixes are registered so requests naming either host are accepted.
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Console.WriteLine("Serving {0} on http://localhost:{1}/ and http://127.0.0.1:{1}/", site, port);
            // Accepts requests forever; each one is served on a pool thread so a slow page does
            // not hold up the next GetContext.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(worker, context));
            }
        }

        private static void Serve(Worker worker, HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                byte[] body;
                // The whole request body is read here, which lets Request report the body as
                // entirely preloaded.
                using (var buffer = new MemoryStream())
                {
                    request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                // Headers are flattened into a name, value, name, value array so they cross the
                // domain boundary as plain strings. For example, Host: a and Accept: b become
                // [Host, a, Accept, b].
                string[] headers = request.Headers.AllKeys.SelectMany(k => new[] { k, request.Headers[k] }).ToArray();
                // Blocks until the site's domain has finished the request and returned its Reply.
                Reply reply = worker.Process(request.HttpMethod, request.RawUrl, headers, body, request.Url.Port);
                context.Response.StatusCode = reply.Status;
                for (int i = 0; i < reply.Headers.Length; i += 2)
                {
                    // Content-Length is skipped because ContentLength64 is set from the actual
                    // body below.
                    if (reply.Headers[i].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                    if (reply.Headers[i].Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) context.Response.ContentType = reply.Headers[i + 1];
                    else if (reply.Headers[i].Equals("Location", StringComparison.OrdinalIgnoreCase)) context.Response.RedirectLocation = reply.Headers[i + 1];
                    else context.Response.Headers.Add(reply.Headers[i], reply.Headers[i + 1]);
                }
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            finally
            {
                // The response is closed even after an error, so the client is never left waiting.
                context.Response.Close();
            }
        }
    }

    /// <summary>
    /// Marked serializable so the Reply built in the site's domain is copied by value to the
    /// caller's domain.
    /// </summary>
    [Serializable]
    public class Reply
    {
        /// <summary>
        /// A request that sends no status, headers or body yields 200 with empty arrays.
        /// </summary>
        public int Status = 200;
        public string[] Headers = new string[0];
        public byte[] Body = new byte[0];
    }

    /// <summary>Lives in the site's application domain and runs one request through HttpRuntime.</summary>
    public class Worker : MarshalByRefObject
    {
        /// <summary>
        /// A null lease keeps the proxy held by Main from expiring after the default idle lease
        /// time.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        public Reply Process(string verb, string rawUrl, string[] headers, byte[] body, int port)
        {
            var request = new Request(verb, rawUrl, headers, body, port);
            // ProcessRequest can return before the page has finished, so the call waits for
            // EndOfRequest to set Done.
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            return request.Reply;
        }
    }

    /// <summary>
    /// One ASP.NET request built from the arrays Serve passes in; the runtime's response calls are
    /// gathered into Reply instead of being written out.
    /// </summary>
    internal class Request : SimpleWorkerRequest
    {
        private readonly string _verb, _rawUrl, _path, _query;
        private readonly string[] _headers;
        private readonly byte[] _body;
        private readonly int _port;
        private readonly MemoryStream _output = new MemoryStream();
        private readonly System.Collections.Generic.List<string> _responseHeaders = new System.Collections.Generic.List<string>();
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);
        internal readonly Reply Reply = new Reply();

        /// <summary>
        /// The base class gets the path without its leading slash and the query apart. For example,
        /// "/a/b.aspx?x=1" gives "a/b.aspx" and "x=1"; output goes to TextWriter.Null because the
        /// overrides below collect it.
        /// </summary>
        internal Request(string verb, string rawUrl, string[] headers, byte[] body, int port)
            : base(rawUrl.Split('?')[0].TrimStart('/'), rawUrl.Contains("?") ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : string.Empty, TextWriter.Null)
        {
            _verb = verb;
            _rawUrl = rawUrl;
            // Only the path is unescaped, so "%20" becomes a space, while the query stays escaped.
            _path = Uri.UnescapeDataString(rawUrl.Split('?')[0]);
            _query = rawUrl.Contains("?") ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : string.Empty;
            _headers = headers;
            _body = body;
            _port = port;
        }

        /// <summary>
        /// Searches the name, value pairs case-insensitively; the first match wins, and null means
        /// the header is absent.
        /// </summary>
        private string Header(string name)
        {
            for (int i = 0; i < _headers.Length; i += 2)
            {
                if (_headers[i].Equals(name, StringComparison.OrdinalIgnoreCase)) return _headers[i + 1];
            }
            return null;
        }

        public override string GetHttpVerbName() { return _verb; }
        public override string GetRawUrl() { return _rawUrl; }
        public override string GetUriPath() { return _path; }
        public override string GetFilePath() { return _path; }
        public override string GetPathInfo() { return string.Empty; }
        public override string GetQueryString() { return _query; }
        public override int GetLocalPort() { return _port; }
        /// <summary>
        /// The port is cut off, so "localhost:8080" gives "localhost"; without a Host header the
        /// name is "localhost".
        /// </summary>
        public override string GetServerName() { return (Header("Host") ?? "localhost").Split(':')[0]; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        /// <summary>
        /// The runtime's header index is turned back into its name and looked up in the pairs.
        /// </summary>
        public override string GetKnownRequestHeader(int index) { return Header(GetKnownRequestHeaderName(index)); }
        public override string GetUnknownRequestHeader(string name) { return Header(name); }
        public override string[][] GetUnknownRequestHeaders()
        {
            var result = new System.Collections.Generic.List<string[]>();
            for (int i = 0; i < _headers.Length; i += 2)
            {
                // Only headers the runtime has no known index for are returned here; the others
                // are served by GetKnownRequestHeader.
                if (GetKnownRequestHeaderIndex(_headers[i]) < 0) result.Add(new[] { _headers[i], _headers[i + 1] });
            }
            return result.ToArray();
        }
        public override byte[] GetPreloadedEntityBody() { return _body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int GetPreloadedEntityBodyLength() { return _body.Length; }
        public override int GetTotalEntityBodyLength() { return _body.Length; }
        /// <summary>
        /// The whole body was preloaded, so nothing is left to read.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        /// <summary>
        /// Only the status code is kept; the description is dropped.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
        /// <summary>
        /// Known headers go into the same pair list as unknown ones, keeping the layout Serve
        /// reads.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value); }
        public override void SendUnknownResponseHeader(string name, string value) { _responseHeaders.Add(name); _responseHeaders.Add(value); }
        public override void SendResponseFromMemory(byte[] data, int length) { _output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            byte[] content = File.ReadAllBytes(filename);
            // A negative length means the rest of the file. For example, a 100-byte file read from
            // offset 10 with length -1 writes 90 bytes.
            _output.Write(content, (int)offset, (int)(length < 0 ? content.Length - offset : length));
        }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
        public override void FlushResponse(bool finalFlush) { }
        /// <summary>
        /// The Reply must be complete before Done is set, because Process returns it as soon as it
        /// wakes.
        /// </summary>
        public override void EndOfRequest()
        {
            Reply.Headers = _responseHeaders.ToArray();
            Reply.Body = _output.ToArray();
            Done.Set();
        }
    }
}
