// Stand-in for the update web service (Updates.asmx) that TorroTro's CheckForUpdatesWrapper calls.
// It serves the one SOAP 1.1 operation, CheckForUpdates, on a loopback port, answering from a
// catalogue file whose lines read "product version download-link sha1 release-notes-url".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace UpdateServer {
    /// <summary>Answers CheckForUpdates requests from a catalogue file.</summary>
    public sealed class UpdateServer : IDisposable {
        /// <summary>Starts serving on the loopback port.</summary>
        /// <param name="port">The port.</param>
        /// <param name="cataloguePath">The catalogue file, read at each request.</param>
        public UpdateServer(int port, string cataloguePath) {
            _cataloguePath = cataloguePath;
            Uri = new Uri($"http://127.0.0.1:{port}/Updates.asmx");
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            _listener.BeginGetContext(HandleRequest, null);
        }

        /// <summary>Gets the address of the web service.</summary>
        public Uri Uri { get; }

        /// <summary>Stops serving.</summary>
        public void Dispose() => _listener.Close();

        private void HandleRequest(IAsyncResult result) {
            HttpListenerContext context;
            try {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(HandleRequest, null);
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException) {
                return;
            }
            XElement reply;
            try {
                reply = Answer(XDocument.Load(context.Request.InputStream));
            }
            catch (Exception ex) {
                context.Response.StatusCode = 500;
                reply = new XElement(_soap + "Fault",
                    new XElement("faultcode", "soap:Client"),
                    new XElement("faultstring", ex.Message));
            }
            var envelope = new XElement(_soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", _soap), new XElement(_soap + "Body", reply));
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private XElement Answer(XDocument request) {
            var call = request.Descendants(_service + "CheckForUpdates").Single();
            string product = (string)call.Element(_service + "product");
            var current = Version.Parse((string)call.Element(_service + "currentVersion"));
            var entries = File.ReadAllLines(_cataloguePath)
                .Select(line => line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length >= 4 && !fields[0].StartsWith("#") && fields[0] == product)
                .ToList();
            if (entries.Count == 0) {
                throw new ArgumentException("Unknown product: " + product);
            }
            var next = entries.Where(fields => Version.Parse(fields[1]) > current).OrderBy(fields => Version.Parse(fields[1])).LastOrDefault();
            var result = new XElement(_service + "CheckForUpdatesResult",
                new XElement(_service + "Product", product),
                new XElement(_service + "CurrentVersion", current));
            if (next != null) {
                result.Add(new XElement(_service + "NextVersion", next[1]),
                    new XElement(_service + "DownloadLink", next[2]),
                    new XElement(_service + "FileHashCode", next[3]),
                    new XElement(_service + "ReleaseNotesURL", next.ElementAtOrDefault(4)));
            }
            return new XElement(_service + "CheckForUpdatesResponse", result);
        }

        /// <summary>Serves until the process is stopped.</summary>
        /// <param name="args">The port and the catalogue file.</param>
        public static void Main(string[] args) {
            if (args.Length != 2) {
                Console.Error.WriteLine("usage: mono UpdateServer.exe PORT CATALOGUE");
                Environment.Exit(2);
            }
            var server = new UpdateServer(int.Parse(args[0]), Path.GetFullPath(args[1]));
            Console.WriteLine("Update server at " + server.Uri);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _cataloguePath;

        private static readonly XNamespace _soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace _service = "http://tempuri.org/";
    }
}
