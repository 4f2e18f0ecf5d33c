/*
 * Sends the web requests of an output, with the bearer token it was made with. Each call returns
 * the reply's body, or an empty string when the request fails; when the server can't be reached
 * the user is offered to retry the request.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace OutputWebUtils
{
    public class RequestHelper
    {
        public RequestHelper(string accessToken)
        {
            _accessToken = accessToken;
        }

        public Task<string> SendGetRequestAsync(string url)
        {
            return SendAsync(() => new HttpRequestMessage(HttpMethod.Get, url));
        }

        public Task<string> SendPostRequestAsync(string url)
        {
            return SendPostRequestAsync(url, new StringContent(string.Empty));
        }

        public Task<string> SendPostRequestAsync(string url, HttpContent content)
        {
            return SendAsync(() => new HttpRequestMessage(HttpMethod.Post, url) { Content = content });
        }

        public Task<string> SendPutRequestAsync(string url, byte[] data, long from, long to, long total)
        {
            return SendAsync(() =>
            {
                var content = new ByteArrayContent(data);
                content.Headers.ContentRange = new ContentRangeHeaderValue(from, to, total);
                return new HttpRequestMessage(HttpMethod.Put, url) { Content = content };
            });
        }

        public Task<string> SendDeleteRequestAsync(string url)
        {
            return SendAsync(() => new HttpRequestMessage(HttpMethod.Delete, url));
        }

        /// <summary>
        /// The reply's body as a stream to read, or null when the request fails.
        /// </summary>
        public async Task<Stream> SendGetStreamRequestAsync(string url)
        {
            var response = await SendAsync(() => new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead);
            return response == null ? null : await response.Content.ReadAsStreamAsync();
        }

        private async Task<string> SendAsync(Func<HttpRequestMessage> makeRequest)
        {
            using (var response = await SendAsync(makeRequest, HttpCompletionOption.ResponseContentRead))
                return response == null ? string.Empty : await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// The successful reply, or null; a request whose server can't be reached is made again
        /// while the user asks to retry it.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(Func<HttpRequestMessage> makeRequest, HttpCompletionOption completion)
        {
            while (true)
            {
                try
                {
                    var response = await _client.SendAsync(Authorize(makeRequest()), completion);
                    if (response.IsSuccessStatusCode)
                        return response;
                    response.Dispose();
                    return null;
                }
                catch (HttpRequestException) when (WebRequestRetryer.RetryRequested())
                {
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private HttpRequestMessage Authorize(HttpRequestMessage request)
        {
            if (!string.IsNullOrEmpty(_accessToken))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            return request;
        }

        private readonly string _accessToken;
        private static readonly HttpClient _client = new HttpClient();
    }
}
