/*
 * Asks the update web service for a product's next version with a hand-built SOAP 1.1 request,
 * posted through one shared HttpClient. The reply body is read before the status is checked, so a
 * SOAP fault that arrives with an error status still becomes a SoapException. Other failures, and
 * a reply without the result element, become HttpRequestException. Result fields are parsed
 * leniently: missing or malformed versions and URIs turn into null, and the current version and
 * product fall back to the values that were sent.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;

namespace TorroTro.CheckForUpdates {
    /// <summary>Calls the update web service's CheckForUpdates operation over SOAP 1.1.</summary>
    internal class CheckForUpdatesWrapper : ICheckForUpdatesWrapper {
        /// <summary>Posts the product and its current version to the server and builds the response from its reply.</summary>
        /// <param name="productInfo">The product and its current version.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="serverUri">The update web service.</param>
        /// <returns>The server's answer.</returns>
        /// <exception cref="SoapException">The server answered with a SOAP fault.</exception>
        /// <exception cref="HttpRequestException">The server could not be reached or failed.</exception>
        public async Task<UpdateResponse> SendSoapRequestAsync(ProductInfo productInfo, CancellationToken cancellationToken, Uri serverUri) {
            var envelope = new XElement(_soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", _soap),
                new XElement(_soap + "Body",
                    new XElement(_service + _operation,
                        new XElement(_service + "product", productInfo.Product),
                        new XElement(_service + "currentVersion", productInfo.CurrentVersion))));
            var request = new HttpRequestMessage(HttpMethod.Post, serverUri) {
                Content = new StringContent(envelope.ToString(), Encoding.UTF8, "text/xml")
            };
            // The SOAPAction header value is sent wrapped in double quotes.
            request.Headers.Add("SOAPAction", "\"" + _service + _operation + "\"");

            using (var reply = await _client.SendAsync(request, cancellationToken)) {
                string text = await reply.Content.ReadAsStringAsync();
                XElement body = null;
                // XML that will not parse is ignored only when the status is an error. That leaves
                // body null, so EnsureSuccessStatusCode throws; with a success status the
                // XmlException propagates to the caller.
                try {
                    body = XDocument.Parse(text).Root?.Element(_soap + "Body");
                }
                catch (XmlException) when (!reply.IsSuccessStatusCode) {
                }
                var fault = body?.Element(_soap + "Fault");
                if (fault != null) {
                    // SOAP 1.1 fault children are unqualified, so they are looked up without a
                    // namespace. A faultcode of soap:Client gives Client; a missing faultcode
                    // gives an empty local name.
                    string[] code = ((string)fault.Element("faultcode") ?? string.Empty).Split(':');
                    throw new SoapException((string)fault.Element("faultstring"), new XmlQualifiedName(code.Last(), _soap.NamespaceName));
                }
                reply.EnsureSuccessStatusCode();

                var result = body?.Element(_service + _operation + "Response")?.Element(_service + _operation + "Result")
                    ?? throw new HttpRequestException("The update server's reply has no " + _operation + "Result.");
                // NextVersion stays null when it is absent or unparseable. CurrentVersion falls
                // back to the request's version in that case; Product falls back only when its
                // element is absent.
                return new UpdateResponse {
                    NextVersion = ParseVersion(result, "NextVersion"),
                    CurrentVersion = ParseVersion(result, "CurrentVersion") ?? productInfo.CurrentVersion,
                    ReleaseNotesURL = ParseUri(result, "ReleaseNotesURL"),
                    DownloadLink = ParseUri(result, "DownloadLink"),
                    FileHashCode = (string)result.Element(_service + "FileHashCode"),
                    Product = (string)result.Element(_service + "Product") ?? productInfo.Product
                };
            }
        }

        private static Version ParseVersion(XElement result, string name) {
            return Version.TryParse((string)result.Element(_service + name), out var version) ? version : null;
        }

        /// <summary>
        /// Only absolute URIs are accepted; a relative or missing value yields null.
        /// </summary>
        private static Uri ParseUri(XElement result, string name) {
            return Uri.TryCreate((string)result.Element(_service + name), UriKind.Absolute, out var uri) ? uri : null;
        }

        /// <summary>
        /// Static, so every instance and every call reuses the same client.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();
        private static readonly XNamespace _soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace _service = "http://tempuri.org/";
        private const string _operation = "CheckForUpdates";
    }
}
