/*
 * Starts the host example as a child process on a free loopback port and waits until its home page
 * answers 200. Tests then send requests through an HttpClient that does not follow redirects, so
 * they can inspect 302 responses. HostCollection makes xUnit build one Host for all classes in the
 * "Host" collection; they share the process, its web root and its SQLite database. Dispose signals
 * the whole process group. Page wraps one response: it keeps the HTML, collects the hidden inputs,
 * and PostBack re-sends them with __EVENTTARGET the way an ASP.NET postback does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    /// <summary>The host example, started by the README's start command on a free port and stopped after</summary>
    public class Host : IDisposable
    {
        private readonly Process _process;

        public Host()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so that the host can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            // With redirects off, 302 responses reach the tests with their Location header; the
            // three-minute timeout allows for slow pages.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromMinutes(3) };

            // setsid puts the script in a new session, so the group id that Dispose signals covers
            // the script and everything it starts.
            ProcessStartInfo start = new ProcessStartInfo("setsid", "bash host/start.sh " + port)
            {
                WorkingDirectory = Repository.Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            _process = Process.Start(start);
            // Both streams are redirected and drained asynchronously with handlers that discard
            // the lines, so a full pipe cannot stall the child.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            // Polls once a second; fails as soon as five minutes pass or the process exits.
            for (DateTime until = DateTime.Now.AddMinutes(5); !Ready(); Thread.Sleep(1000))
            {
                Assert.True(DateTime.Now < until && !_process.HasExited, "The host did not start.");
            }
        }

        public HttpClient Client { get; }

        public string Url { get; }

        public string WebRoot
        {
            get { return System.IO.Path.Combine(Repository.Root, ".webroot"); }
        }

        /// <summary>Runs SQL against the host's Innovator database</summary>
        public object Sql(string sql)
        {
            // The database file lies under the web root's App_Data; Repository.Sql returns the
            // first column of the first row.
            return Repository.Sql(System.IO.Path.Combine(WebRoot, "App_Data", "InnovatorSolutions.db"), sql);
        }

        public Page Open(string path)
        {
            // Blocks on the request; the Page constructor fails the test unless the status is 200
            // or 302.
            return new Page(this, Url + path, Client.GetAsync(Url + path).Result);
        }

        private bool Ready()
        {
            try
            {
                // A failed connection surfaces from .Result as an AggregateException and counts as
                // not ready, as does any status other than 200.
                return Client.GetAsync(Url + "/SitePages/Home.aspx").Result.StatusCode == HttpStatusCode.OK;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The negative id after "--" makes kill signal the process group rather than the
            // single process; the wait is then capped at ten seconds.
            Process.Start("kill", "-TERM -- -" + _process.Id).WaitForExit();
            _process.WaitForExit(10000);
        }
    }

    /// <summary>
    /// Attaching this to the "Host" collection makes xUnit create one Host before the collection's
    /// first test and dispose it after the last.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<Host>
    {
    }

    /// <summary>A page as a browser holds it: its HTML and the form fields it posts back</summary>
    public class Page
    {
        private readonly Host _host;
        private readonly string _url;

        public Page(Host host, string url, HttpResponseMessage response)
        {
            _host = host;
            _url = url;
            Response = response;
            // The body is read before the status check so that a failure message shows the HTML.
            Html = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Found, Html);
            // Matches inputs that begin with type="hidden", allowing ">" inside quoted values. An
            // input without a value maps to an empty string, and two hidden inputs with the same
            // name make ToDictionary throw.
            Fields = Regex.Matches(Html, "<input type=\"hidden\"(?:[^>\"]|\"[^\"]*\")*>").Cast<Match>()
                .Select(m => Attributes(m.Value))
                .ToDictionary(a => a["name"], a => a.ContainsKey("value") ? a["value"] : string.Empty);
        }

        public Dictionary<string, string> Fields { get; }

        public string Html { get; }

        public HttpResponseMessage Response { get; }

        /// <summary>The name a LinkButton posts back, found by its text</summary>
        public string LinkTarget(string text)
        {
            // Matches the HTML-encoded href __doPostBack('name','') directly followed by the
            // link's text and </a>; it returns an empty string when no such link exists, and tests
            // use that to check that a link is absent.
            return Regex.Match(Html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"[^>]*>" + Regex.Escape(text) + "</a>").Groups[1].Value;
        }

        /// <summary>The name of a submit button, found by its text</summary>
        public string Button(string text)
        {
            // Expects the name attribute before the value attribute; gives an empty string when no
            // button has that text.
            return Regex.Match(Html, "<input type=\"submit\" name=\"([^\"]+)\" value=\"" + Regex.Escape(text) + "\"").Groups[1].Value;
        }

        /// <summary>Posts the form back, as a click on a LinkButton (eventTarget) or with extra fields</summary>
        public Page PostBack(string eventTarget, params string[] namesAndValues)
        {
            // Starts from the page's hidden fields, so view state goes back with the post. Later
            // pairs override them, and namesAndValues must hold an even number of entries. The
            // post goes to the page's own URL.
            Dictionary<string, string> form = new Dictionary<string, string>(Fields);
            form["__EVENTTARGET"] = eventTarget;
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                form[namesAndValues[i]] = namesAndValues[i + 1];
            }
            return new Page(_host, _url, _host.Client.PostAsync(_url, new FormUrlEncodedContent(form)).Result);
        }

        /// <summary>The Composite web part's data area</summary>
        public string Data
        {
            // The lazy match stops at the first closing span; an empty string results when the
            // data area is absent.
            get { return Regex.Match(Html, "<span id=\"compositeWebPart_[^\"]*_lblData\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value; }
        }

        public string Field(string idEnd)
        {
            // Matches on the part after "$" because ASP.NET prefixes each control's name with its
            // containers' ids; First throws when no field matches.
            return Fields.First(f => f.Key.EndsWith("$" + idEnd)).Value;
        }

        private static Dictionary<string, string> Attributes(string tag)
        {
            // Attribute names must be word characters, and values are HTML-decoded; a repeated
            // attribute name makes ToDictionary throw.
            return Regex.Matches(tag, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
        }
    }
}
