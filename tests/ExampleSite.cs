/*
 * Provides the xUnit class fixture that runs the example site as a bash child process on a free
 * port and kills it on disposal, plus the Page and Browser types tests use to reach it over HTTP.
 * Browser sends every request with one shared cookie container and without following redirects,
 * and it returns a Page with the status, Location header, body and requested URL. Post rebuilds a
 * form from a Page's markup with regular expressions, so one call's Page is the next call's input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace TALNEDOR.Tests
{
    /// <summary>
    /// Test helper: the example site started with example/start on a free port (one per test
    /// class), and a browser-like client that reads pages and posts their forms back.
    /// </summary>
    public sealed class ExampleSite : IDisposable
    {
        private readonly Process _host;
        public readonly int Port;
        public readonly string Folder;

        public ExampleSite()
        {
            Port = TestFarm.FreePort();
            var start = new ProcessStartInfo("bash", string.Format("example/start --no-build {0}", Port))
            {
                WorkingDirectory = TestFarm.Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // One folder per port under the temp path, handed to the script as EXAMPLE_SITE; tests
            // write files under its hive.
            Folder = Path.Combine(Path.GetTempPath(), "talnedor-site-" + Port);
            start.EnvironmentVariables["EXAMPLE_SITE"] = Folder;
            _host = Process.Start(start);
            // Both redirected streams are read asynchronously and discarded, so the child never
            // stalls on a full pipe.
            _host.OutputDataReceived += (s, e) => { };
            _host.ErrorDataReceived += (s, e) => { };
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();
            TestFarm.WaitForPort(Port, 60, "The example site");
        }

        public string Content(string path) { return "http://localhost:" + Port + path; }
        public string Admin(string path) { return "http://127.0.0.1:" + Port + path; }

        /// <summary>Runs a host action (/_admin/host.ashx) and fails on its error.</summary>
        public string Host(string query)
        {
            Page page = new Browser().Get(Admin("/_admin/host.ashx?" + query));
            // Any status other than 200, including a redirect, throws with the response body as
            // the message.
            if (page.Status != 200)
            {
                throw new InvalidOperationException(page.Html);
            }
            return page.Html;
        }

        public void Dispose()
        {
            // example/start execs the host, so this process is the host itself.
            if (!_host.HasExited)
            {
                _host.Kill();
            }
        }
    }

    /// <summary>
    /// Status and Location come from the response, Html is its body, and Url is the address it was
    /// sent to, which Browser.Post reuses as the form target.
    /// </summary>
    public class Page
    {
        public int Status;
        public string Location;
        public string Html;
        public string Url;

        /// <summary>The text of the element with this id (span, textarea) or the value of the input.</summary>
        public string Field(string id)
        {
            // An input is matched first; its decoded value is returned, or empty if it has no
            // value attribute. Otherwise an element with that id and a matching closing tag yields
            // its trimmed, decoded inner text, and null means nothing matched.
            Match input = Regex.Match(Html, "<input[^>]*id=\"" + id + "\"[^>]*>");
            if (input.Success)
            {
                Match value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                return value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : string.Empty;
            }
            Match element = Regex.Match(Html, "<(\\w+)[^>]*id=\"" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
            return element.Success ? WebUtility.HtmlDecode(element.Groups[2].Value).Trim() : null;
        }

        /// <summary>The selected option's value of a select by name.</summary>
        public string Selected(string name)
        {
            Match select = Regex.Match(Html, "<select name=\"" + Regex.Escape(name) + "\".*?</select>", RegexOptions.Singleline);
            // Only an option with selected written before value matches; with none, the result is
            // null.
            Match option = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
            return option.Success ? option.Groups[1].Value : null;
        }
    }

    /// <summary>Keeps cookies; posts a page's form with its hidden fields, inputs and selects, and the values given.</summary>
    public class Browser
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public Page Get(string url) { return Send(url, null); }

        public Page Post(Page page, string button, params string[] nameValues)
        {
            var fields = new Dictionary<string, string>();
            // As in a browser, only checked checkboxes and radios are sent. A checked one without
            // a value sends on, and a text or hidden input without a value sends an empty string.
            foreach (Match m in Regex.Matches(page.Html, "<input type=\"(hidden|text|checkbox|radio)\"([^>]*)>"))
            {
                string name = Attr(m.Groups[2].Value, "name");
                bool isCheck = m.Groups[1].Value == "checkbox" || m.Groups[1].Value == "radio";
                if (name != null && (!isCheck || m.Groups[2].Value.Contains("checked=\"checked\"")))
                {
                    fields[name] = WebUtility.HtmlDecode(Attr(m.Groups[2].Value, "value") ?? (isCheck ? "on" : string.Empty));
                }
            }
            foreach (Match m in Regex.Matches(page.Html, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
            {
                // A select sends its selected option, or else its first one; a select without
                // options is left out.
                Match option = Regex.Match(m.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success) option = Regex.Match(m.Value, "<option value=\"([^\"]*)\"");
                if (option.Success) fields[m.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value);
            }
            foreach (Match m in Regex.Matches(page.Html, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                // Leading line breaks are dropped, as HTML ignores a line break right after the
                // opening tag.
                fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            }
            // Caller pairs are applied last, in order. A value replaces the scraped one and null
            // removes the field, so a later pair wins over an earlier pair with the same name. An
            // odd-length array throws when the last value is read.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] == null) fields.Remove(nameValues[i]);
                else fields[nameValues[i]] = nameValues[i + 1];
            }
            if (button != null)
            {
                fields[button] = "x";
            }
            string body = string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)));
            return Send(page.Url, body);
        }

        private static string Attr(string attributes, string name)
        {
            // \b keeps a longer attribute from matching, e.g. name inside filename.
            Match m = Regex.Match(attributes, "\\b" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        private Page Send(string url, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            // Redirects are not followed, so tests can read the Location of a 302.
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error statuses such as 404 or 500 raise WebException. Its response is used so
                // the caller still gets the status and body. A failure with no response, such as a
                // refused connection, propagates.
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return new Page { Status = (int)response.StatusCode, Location = response.Headers["Location"], Html = reader.ReadToEnd(), Url = url };
            }
        }
    }
}
