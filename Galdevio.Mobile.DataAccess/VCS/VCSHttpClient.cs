/*
 * Sends a request described by VCSClientParameters through one shared HttpClient and parses the
 * response body as XML. The single instance is created by the static field and reached through
 * Instance. Its handler allows 100 connections per server and decompresses gzip, and the client
 * itself never times out, so each call's limit comes from the cancellation token in SendRequest.
 * InvokeVCS builds the message, SendRequest applies the timeout, and InvokeVCS then strips DOCTYPE
 * declarations before parsing.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using System.Net.Http;
using System.Xml.Linq;
using System.IO;

namespace Galdevio.Mobile.DataAccess.VCS
{
    public sealed class VCSHttpClient
    {
        static readonly VCSHttpClient instance = new VCSHttpClient();
        readonly HttpClient _httpClient = null;

        /// <summary>
        /// The empty static constructor makes the runtime initialise the instance field on the
        /// class's first use.
        /// </summary>
        static VCSHttpClient() { }

        VCSHttpClient()
        {
            HttpClientHandler _httpClientHandler = new HttpClientHandler();
            _httpClientHandler.MaxConnectionsPerServer = 100;
            _httpClientHandler.AutomaticDecompression = System.Net.DecompressionMethods.GZip;

            _httpClient = new HttpClient(_httpClientHandler);
            // Allows responses of up to int.MaxValue bytes to be buffered.
            _httpClient.MaxResponseContentBufferSize = 2147483647;
            // Disabled so that only the per-call token in SendRequest limits a request.
            _httpClient.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
        }

        public static VCSHttpClient Instance
        {
            get
            {
                return instance;
            }
        }

        public async Task<XDocument> InvokeVCS(VCSClientParameters _vcsClientParameters)
        {
            // Everything up to the try block runs unwrapped: a null Credentials or a malformed
            // FullUrl throws directly to the caller.
            HttpRequestMessage _requestMessage = new HttpRequestMessage();
            _requestMessage.Headers.Add("username", _vcsClientParameters.Credentials.Username);
            _requestMessage.Headers.Add("password", _vcsClientParameters.Credentials.Password);
            if (_vcsClientParameters.GZip)
            {
                _requestMessage.Headers.Add("Accept", "application/gzip");
                _requestMessage.Headers.Add("Accept-Encoding", "gzip");
            }
            _requestMessage.RequestUri = new Uri(_vcsClientParameters.FullUrl);
            // POST and Post share a value, so the final Get fallback is reached only by values
            // cast into the enum.
            _requestMessage.Method = (_vcsClientParameters.HttpVerbType == VCSBaseUri.VCSHttpVerbType.GET) ? HttpMethod.Get : (_vcsClientParameters.HttpVerbType == VCSBaseUri.VCSHttpVerbType.POST) ? HttpMethod.Post : (_vcsClientParameters.HttpVerbType == VCSBaseUri.VCSHttpVerbType.PUT) ? HttpMethod.Put : (_vcsClientParameters.HttpVerbType == VCSBaseUri.VCSHttpVerbType.DELETE) ? HttpMethod.Delete : HttpMethod.Get;
            // GET and DELETE send no body, so their parameters travel only in the query string.
            if (_requestMessage.Method == HttpMethod.Post || _requestMessage.Method == HttpMethod.Put)
            {
                _requestMessage.Content = _vcsClientParameters.BodyContent;
            }

            try
            {
                // The status code is not checked; any response body is read and parsed as XML.
                HttpResponseMessage _httpResponseMessage = await SendRequest(_requestMessage, _vcsClientParameters.Timeout);
                using (Stream respStream = await _httpResponseMessage.Content.ReadAsStreamAsync())
                using (StreamReader reader = new StreamReader(respStream, Encoding.UTF8))
                {
                    string _xmlContentFromResponse = string.Empty;
                    try
                    {
                        _xmlContentFromResponse = await reader.ReadToEndAsync();
                        _xmlContentFromResponse = System.Text.RegularExpressions.Regex.Replace(_xmlContentFromResponse, "<!DOCTYPE[^>]*>", string.Empty);
                        return XDocument.Parse(_xmlContentFromResponse);
                    }
                    catch (Exception ex)
                    {
                        // The message carries the text read so far, empty if reading itself
                        // failed. The outer catch wraps this again, so callers see it as an inner
                        // exception.
                        throw new HttpRequestException($"Err reading response: {_xmlContentFromResponse}", ex);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new HttpRequestException("Failed reading RESTful Service", ex);
            };
        }

        public async Task<HttpResponseMessage> SendRequest(HttpRequestMessage message, int timeout)
        {
            // The timeout is taken as seconds: 30 cancels the send after 30 seconds.
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout)))
            {
                try
                {
                    return await _httpClient.SendAsync(message, cts.Token);
                }
                catch (OperationCanceledException ex)
                {
                    throw new HttpRequestException("Timeout '" + timeout.ToString() + "' invoking RESTful Service", ex);
                }
                catch (Exception ex)
                {
                    throw new HttpRequestException("Failed invoking RESTful Service", ex);
                };
            }
        }
    }
}
