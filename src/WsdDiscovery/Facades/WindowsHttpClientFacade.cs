/*
 * Sends DELETE, GET, POST and PUT requests over HttpClient to one device. The device is given by
 * an IP address and port, and each request gives only a relative path. Setting the host recomputes
 * a URI-ready host string. Each request joins the scheme, that host string and the port with the
 * relative path. All requests pass through PerformNetOperation, which can apply a shorter timeout
 * per call. It wraps either the response or any thrown exception in
 * WindowsHttpResponseMessageFacade, so callers get a result object instead of an exception. The
 * string overloads return null when the path is not a valid relative URI.
 */
using Ixvevo.WsdDiscovery.Facades;
using Ixvevo.WsdDiscovery.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.WsdDiscovery.Facades
{
    /// <summary>
    /// HttpClientFacade
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WindowsHttpClientFacade : IWindowsHttpClient
    {
        #region Private Variables

        private string _port;
        private IPAddress _serverHostName;
        /// <summary>
        /// The host part used to build request URIs, written by UpdateServerUri. IPv6 addresses
        /// appear here in brackets and without a zone id.
        /// </summary>
        private string _formattedServerAddress;
        private readonly HttpClient _netHttpClient;
        private bool _disposed = false;

        #endregion

        #region Constructor
        public WindowsHttpClientFacade(IPAddress hn, string port)
        {
            // A null address becomes 0.0.0.0. Going through the property setter also fills
            // _formattedServerAddress before any request can be made.
            ServerHostName = hn ?? IPAddress.Parse("0.0.0.0");
            // A null or empty port falls back to "8080". The field is set directly, because the
            // Port setter would only recompute the host string.
            _port = string.IsNullOrEmpty(port) ? "8080" : port;
            IsSecure = false;

            _netHttpClient = new System.Net.Http.HttpClient();
            // We set a default timeout of 3 seconds to ensure that we do not receive perpetual timeouts that would never resolve.
            Timeout = new TimeSpan(0, 0, 0, 3);
        }
        #endregion

        #region Properties
        public IPAddress ServerHostName
        {
            get { return _serverHostName; }
            private set
            {
                _serverHostName = value;
                UpdateServerUri();
            }
        }

        public string Port
        {
            get { return _port; }
            // Port is read again for each request in FormatRequestUri, so a change applies to the
            // next call.
            set
            {
                _port = value;
                UpdateServerUri();
            }
        }

        /// <summary>
        /// When true, requests use https and port 443, and Port is ignored.
        /// </summary>
        public bool IsSecure { get; set; }

        /// <summary>
        /// DefaultRequestHeaders
        /// </summary>
        public IDictionary<string, string> DefaultRequestHeaders
        {
            get
            {
                if (_netHttpClient != null)
                {
                    // Returns a snapshot. Headers with several values are joined with ", ", and
                    // changing the dictionary does not change the client.
                    return _netHttpClient.DefaultRequestHeaders.ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                }
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// UserAgentHeader
        /// </summary>
        public IEnumerable<string> UserAgentHeader
        {
            get
            {
                if (_netHttpClient != null)
                {
                    // A lazily evaluated view over the live header collection, so it reflects
                    // later additions.
                    return _netHttpClient.DefaultRequestHeaders.UserAgent.Select(info => info.ToString());
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    if (_netHttpClient != null)
                    {
                        foreach (var s in value)
                        {
                            // ParseAdd adds to the existing User-Agent values instead of replacing
                            // them, and throws FormatException for an invalid product string.
                            _netHttpClient.DefaultRequestHeaders.UserAgent.ParseAdd(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ExpectContinueHeader
        /// </summary>
        public bool ExpectContinueHeader {
            // The header is a nullable bool, and an unset value reads as false.
            get { return _netHttpClient != null && _netHttpClient.DefaultRequestHeaders.ExpectContinue != null && _netHttpClient.DefaultRequestHeaders.ExpectContinue.Value; }
            set
            {
                if (_netHttpClient != null)
                {
                    _netHttpClient.DefaultRequestHeaders.ExpectContinue = value;
                }
            }
        }
        /// <summary>
        /// Timeout
        /// </summary>
        public TimeSpan Timeout
        {
            get
            {
                if (_netHttpClient != null)
                {
                    return _netHttpClient.Timeout;
                }

                throw new InvalidOperationException();
            }
            // The exception is swallowed. HttpClient rejects zero or negative values, and it also
            // rejects any change after its first request. In those cases the previous timeout
            // stays.
            set
            {
                if (_netHttpClient != null)
                {
                    try
                    {
                        _netHttpClient.Timeout = value;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Address
        /// </summary>
        public string Address
        {
            get
            {
                // Unlike the host string used for requests, this keeps any IPv6 zone id and has no
                // brackets.
                return ServerHostName.ToString();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Cancels every in-flight request made through this client, not just one.
        /// </summary>
        public void CancelPendingRequests()
        {
            if (_netHttpClient != null)
            {
                _netHttpClient.CancelPendingRequests();
            }
        }

        public IWindowsHttpContent CreateContent(string content)
        {
            if (_netHttpClient == null)
            {
                return null;
            }
            // StringContent encodes as UTF-8 with a text/plain content type unless the caller
            // changes its headers.
            return new WindowsHttpContentFacade(new StringContent(content));
        }

        public IWindowsHttpContent CreateContent(byte[] content)
        {
            if (_netHttpClient == null)
            {
                return null;
            }

            return new WindowsHttpContentFacade(new ByteArrayContent(content));
        }

        public async Task<IWindowsHttpResponseMessage> DeleteAsync(Uri requestUri, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            if (_netHttpClient != null)
            {
                return await PerformNetOperation(async (uri, token) => await _netHttpClient.DeleteAsync(uri, token), requestUri, cancellationToken, timeoutOverride);
            }
            return null;
        }

        public async Task<IWindowsHttpResponseMessage> DeleteAsync(string requestUri, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            try
            {
                var uri = new Uri(requestUri, UriKind.Relative);
                return await DeleteAsync(uri, cancellationToken, timeoutOverride);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<IWindowsHttpResponseMessage> GetAsync(Uri requestUri, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            if (_netHttpClient != null)
            {
                return await PerformNetOperation(async (uri, token) => await _netHttpClient.GetAsync(uri, token), requestUri, cancellationToken, timeoutOverride);
            }
            return null;
        }

        public async Task<IWindowsHttpResponseMessage> GetAsync(string requestUri, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            try
            {
                var uri = new Uri(requestUri, UriKind.Relative);
                return await GetAsync(uri, cancellationToken, timeoutOverride);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<IWindowsHttpResponseMessage> PostAsync(Uri requestUri, IWindowsHttpContent content, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            if (_netHttpClient != null)
            {
                // A null content is passed on as a null body.
                var httpContent = (HttpContent)content?.GetBackingField();
                return await PerformNetOperation(async (uri, token) => await _netHttpClient.PostAsync(uri, httpContent, token), requestUri, cancellationToken, timeoutOverride);
            }
            return null;
        }

        public async Task<IWindowsHttpResponseMessage> PostAsync(string requestUri, IWindowsHttpContent content, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            try
            {
                var uri = new Uri(requestUri, UriKind.Relative);
                return await PostAsync(uri, content, cancellationToken, timeoutOverride);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<IWindowsHttpResponseMessage> PutAsync(Uri requestUri, IWindowsHttpContent content, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            if (_netHttpClient != null)
            {
                // The cast runs inside the operation, so a null content throws there.
                // PerformNetOperation then returns that exception wrapped in a response object.
                return await PerformNetOperation(async (uri, token) => await _netHttpClient.PutAsync(uri, (HttpContent) content.GetBackingField(), token), requestUri, cancellationToken, timeoutOverride);
            }
            return null;
        }

        public async Task<IWindowsHttpResponseMessage> PutAsync(string requestUri, IWindowsHttpContent content, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            try
            {
                var uri = new Uri(requestUri, UriKind.Relative);
                return await PutAsync(uri, content, cancellationToken, timeoutOverride);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Private Methods

        private void UpdateServerUri()
        {
            _formattedServerAddress = ServerHostName.ToString();
            if (ServerHostName.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
            {
                if (_formattedServerAddress.LastIndexOf("%", StringComparison.Ordinal) != -1)
                {
                    _formattedServerAddress = $@"[{_formattedServerAddress.Substring(0, _formattedServerAddress.LastIndexOf("%", StringComparison.Ordinal))}]";
                }
                else
                {
                    _formattedServerAddress = $@"[{_formattedServerAddress}]";
                }
            }
        }

        private Uri FormatRequestUri(Uri requestUri)
        {
            var server = new Uri($"{(IsSecure ? "https://" : "http://")}{_formattedServerAddress}" + $":{(IsSecure ? "443" : Port)}");

            return new Uri(server, requestUri);
        }

        private async Task<IWindowsHttpResponseMessage> PerformNetOperation(Func<Uri, CancellationToken, Task<HttpResponseMessage>> op, Uri requestUri, CancellationToken cancellationToken, TimeSpan timeoutOverride)
        {
            try
            {
                var uri = FormatRequestUri(requestUri);
                using (var cts = new CancellationTokenSource())
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken))
                {
                    // The override applies only when it is non-zero and shorter than the client's
                    // Timeout. With Timeout at 3 s, an override of 1 s cancels after 1 s. An
                    // override of 5 s is ignored, and the 3 s client timeout governs.
                    if (timeoutOverride != default(TimeSpan) && timeoutOverride < Timeout)
                    {
                        cts.CancelAfter(timeoutOverride);
                        
                        // The linked token cancels on either the override timer or the caller's
                        // token. Without an override, the caller's token is passed through
                        // unchanged.
                        cancellationToken = linkedCts.Token;
                    }
                    var message = await op(uri, cancellationToken);
                    if (message != null)
                    {
                        return new WindowsHttpResponseMessageFacade(message);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a timeout cancellation or a bad URI, is returned as a
                // response object holding the exception.
                return new WindowsHttpResponseMessageFacade(e);
            }

            // Reached only when the operation yields no response message.
            return null;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the HttpClient on the first call only, which also cancels any requests still
        /// pending.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _netHttpClient?.Dispose();
                }

                _disposed = true;
            }
        }
        #endregion
    }
}
