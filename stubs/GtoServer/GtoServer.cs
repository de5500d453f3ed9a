// Stands in for the company's VCSHost XML web service (and, under /external/, the third-party job systems it
// configures) that the GTO app talks to. Written from the app's calls (SyncService, each model's SendToServer and
// SetDataFromXml, LogonViewModel, GalleryViewModel, CylinderLookup, ExternalCommsAccess), not from any real server.
//
// Transport, as the app's VCS client (Galdevio.Mobile.DataAccess) speaks it:
//   {base}/VCSHost/VCSHost.svc/<anything>/<Method>?k=v&...   routed on the last path segment
//   headers "username"/"password" (plain), parameters in the query string (POST repeats them in a
//   form body: ignored), JSON calls (SavePayloadData, SaveProjectImageData, GTOExternalCommsToken) carry a JSON body.
//   Replies: <Response><Validity>Success|Fail</Validity><XmlData ParameterName="X"><Row a=".."/>...</XmlData>...</Response>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace GtoBackEnd
{
    public sealed partial class GtoServer : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080/";
        public const string ServiceUser = "YOUR_SERVICE_USER";
        public const string ServicePassword = "YOUR_SERVICE_PASSWORD";
        public const string LookupUser = "VCS_USERNAME_PLACEHOLDER";
        public const string LookupPassword = "VCS_PASSWORD_PLACEHOLDER";
        public const string RefusalText = "Invalid user name or password";

        readonly HttpListener _listener;
        /// <summary>
        /// Every Vcs and External call and every log write takes this lock, so Store is used by one
        /// request at a time.
        /// </summary>
        readonly object _sync = new object();
        readonly Task _loop;
        readonly TextWriter _console;
        /// <summary>
        /// Written by Stop and read by the accept loop and the request tasks on other threads.
        /// </summary>
        volatile bool _stopping;

        public Store Store { get; }
        /// <summary>The address it listens on, ending in '/' (e.g. http://127.0.0.1:5080/).</summary>
        public string Url { get; }
        public string DataFolder { get; }

        GtoServer(string url, string dataFolder, TextWriter console)
        {
            // HttpListener prefixes must end in '/'. Port 0 is replaced here, before the prefix is
            // added.
            Url = NormaliseUrl(url);
            DataFolder = Path.GetFullPath(dataFolder);
            _console = console;
            Store = new Store(DataFolder);
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The accept loop runs on the thread pool; the constructor returns as soon as the
            // listener has started.
            _loop = Task.Run(AcceptLoop);
        }

        /// <summary>
        /// Starts the server in this process. <paramref name="url"/> e.g. "http://127.0.0.1:5080/" (port 0 picks a free
        /// port; see <see cref="Url"/>); a <paramref name="dataFolder"/> without a store.json is seeded from seed.json.
        /// </summary>
        public static GtoServer Start(string url = DefaultUrl, string dataFolder = null, TextWriter log = null)
        {
            return new GtoServer(url ?? DefaultUrl, dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data"), log);
        }

        public void Stop()
        {
            // A second Stop, or a Dispose after Stop, returns at once.
            if (_stopping) return;
            _stopping = true;
            try { _listener.Stop(); } catch (ObjectDisposedException) { }
            try { _listener.Close(); } catch (ObjectDisposedException) { }
            // Waits at most 5 s for the accept loop to end; a timeout is not reported.
            try { _loop.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
        }

        public void Dispose() => Stop();

        static string NormaliseUrl(string url)
        {
            var u = url.Trim();
            if (!u.EndsWith("/")) u += "/";
            // The '+' and '*' wildcard hosts become localhost only so Uri can parse the port. u
            // keeps the wildcard unless the port is 0.
            var uri = new Uri(u.Replace("://+", "://localhost").Replace("://*", "://localhost"));
            if (uri.Port == 0)
            {
                // Port 0: the OS picks a free loopback port, which is released again and then
                // used. It is free when probed, not reserved.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                u = new UriBuilder(uri) { Port = port }.Uri.ToString();
            }
            return u;
        }

        async Task AcceptLoop()
        {
            while (!_stopping)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (_stopping)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    // While running, a failed accept is skipped and the loop keeps accepting.
                    if (_stopping) return;
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                // Not awaited, so a slow request never holds up accepting the next one.
                _ = Task.Run(() => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            if ((request.HttpMethod == "POST" || request.HttpMethod == "PUT") && request.Headers["Content-Length"] == null
                && !string.Equals(request.Headers["Transfer-Encoding"], "chunked", StringComparison.OrdinalIgnoreCase))
            {
                // HttpListener has already answered "411 Length Required" (e.g. curl -X POST without -d ''): do nothing.
                try { context.Response.Abort(); } catch (Exception) { }
                return;
            }
            int status = 200;
            string contentType = "text/xml; charset=utf-8";
            string reply;
            string method = "";
            try
            {
                var body = ReadBody(request);
                var path = request.Url.AbsolutePath;
                var root = request.Url.GetLeftPart(UriPartial.Authority);
                if (path.StartsWith("/external/", StringComparison.OrdinalIgnoreCase))
                {
                    contentType = "application/json; charset=utf-8";
                    lock (_sync) { (status, reply) = External(request, path, body, root); }
                    method = path;
                }
                else if (path.IndexOf("/VCSHost/VCSHost.svc/", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The trailing '/' is trimmed first, so ".../VCSHost.svc/json/GetJobs/" gives
                    // "GetJobs".
                    method = path.TrimEnd('/').Split('/').Last();
                    var call = new Call
                    {
                        Method = method,
                        Verb = request.HttpMethod,
                        Query = ParseQuery(request.Url.Query),
                        Body = body,
                        UserName = request.Headers["username"],
                        Password = request.Headers["password"],
                        Root = root,
                    };
                    lock (_sync) { (status, reply) = Vcs(call); }
                }
                else
                {
                    // Unknown paths still get the XML envelope, with Validity Fail.
                    status = 404;
                    reply = Envelope(false, Message("Not found: " + path));
                }
            }
            catch (Exception ex)
            {
                // Any handler exception becomes a 500 with a Fail envelope holding the type and
                // message. The full exception goes to error.log.
                status = 500;
                reply = Envelope(false, Message(ex.GetType().Name + ": " + ex.Message));
                WriteLog("error.log", DateTime.UtcNow.ToString("s") + " " + request.HttpMethod + " " + request.RawUrl + Environment.NewLine + ex + Environment.NewLine);
            }

            try
            {
                // UTF-8 without a byte order mark.
                var bytes = new UTF8Encoding(false).GetBytes(reply);
                var response = context.Response;
                response.StatusCode = status;
                response.ContentType = contentType;
                var acceptEncoding = request.Headers["Accept-Encoding"] ?? string.Empty;
                // Gzip is used whenever "gzip" appears anywhere in Accept-Encoding.
                if (acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    using var buffer = new MemoryStream();
                    // leaveOpen keeps buffer usable. Disposing the GZipStream writes the gzip
                    // trailer, so ToArray must come after this using.
                    using (var gzip = new GZipStream(buffer, CompressionLevel.Fastest, true)) gzip.Write(bytes, 0, bytes.Length);
                    bytes = buffer.ToArray();
                    response.AddHeader("Content-Encoding", "gzip");
                }
                // The length is that of the bytes actually sent, compressed or not.
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
            // method is still "" when the body read failed before routing.
            _console?.WriteLine($"{DateTime.Now:HH:mm:ss} {request.HttpMethod} {method} {status} user={request.Headers["username"]}");
        }

        static string ReadBody(HttpListenerRequest request)
        {
            if (!request.HasEntityBody) return string.Empty;
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>Query string as the client escapes it (Uri.EscapeDataString); '+' is read as a space.</summary>
        static Dictionary<string, string> ParseQuery(string query)
        {
            // Keys are case-insensitive. A repeated key keeps its last value.
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(query)) return result;
            foreach (var part in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = part.IndexOf('=');
                // A part without '=' gives that key the value "".
                var key = Unescape(eq < 0 ? part : part.Substring(0, eq));
                var value = eq < 0 ? string.Empty : Unescape(part.Substring(eq + 1));
                result[key] = value;
            }
            return result;
        }

        /// <summary>
        /// '+' becomes a space before unescaping, so an escaped "%2B" stays a plus: "a+b%2Bc" gives
        /// "a b+c".
        /// </summary>
        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        void WriteLog(string file, string text)
        {
            try
            {
                // A failed log write is dropped and does not change the reply.
                lock (_sync) File.AppendAllText(Path.Combine(DataFolder, file), text);
            }
            catch (IOException)
            {
            }
        }

        // ---------------------------------------------------------------- XML

        sealed class Call
        {
            public string Method;
            public string Verb;
            public Dictionary<string, string> Query;
            public string Body;
            public string UserName;
            public string Password;
            public string Root;
            public Engineer Engineer;

            /// <summary>
            /// Gives null for an absent key and "" for a key with no value.
            /// </summary>
            public string Q(string key) => Query.TryGetValue(key, out var v) ? v : null;
        }

        static string Envelope(bool success, params object[] content)
        {
            // One line, with no whitespace added between elements.
            var response = new XElement("Response", new XElement("Validity", success ? "Success" : "Fail"), content);
            return response.ToString(SaveOptions.DisableFormatting);
        }

        static XElement Message(string text) => new XElement("Message", XmlSafe(text));

        static XElement Section(string name, IEnumerable<IEnumerable<KeyValuePair<string, string>>> rows)
        {
            // Keys starting with "_" and null values are left out, e.g. {Id=3, _x=1, Note=null}
            // gives <Row Id="3"/>. A repeated key in one row makes XElement throw.
            return new XElement("XmlData", new XAttribute("ParameterName", name),
                rows.Select(r => new XElement("Row",
                    r.Where(kv => !kv.Key.StartsWith("_") && kv.Value != null)
                     .Select(kv => new XAttribute(kv.Key, XmlSafe(kv.Value))))));
        }

        static XElement Section(string name, params (string Key, string Value)[] attributes)
        {
            // A section with exactly one Row.
            return Section(name, new[] { attributes.Select(a => new KeyValuePair<string, string>(a.Key, a.Value)) });
        }

        static string XmlSafe(string s)
        {
            // null gives "".
            if (string.IsNullOrEmpty(s)) return s ?? string.Empty;
            // Each char is tested alone, so control characters and both halves of a surrogate
            // pair, such as an emoji, are removed.
            if (s.All(XmlConvert.IsXmlChar)) return s;
            return new string(s.Where(XmlConvert.IsXmlChar).ToArray());
        }

        /// <summary>
        /// Booleans go out as "1" and "0".
        /// </summary>
        static string B(bool b) => b ? "1" : "0";

        /// <summary>
        /// Invariant culture, so the minus sign does not follow the server's culture.
        /// </summary>
        static string I(int i) => i.ToString(CultureInfo.InvariantCulture);
    }
}
