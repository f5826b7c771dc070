/*
 * Wraps an HttpResponseMessage behind IWindowsHttpResponseMessage, either around a real response
 * or around an exception from a failed request. For a real response, the constructor eagerly
 * builds facades for its request and content, which this object owns and disposes together with
 * the response. Status, reason, version and headers pass straight through, and most members throw
 * InvalidOperationException when no response is wrapped, which is always the case for the
 * exception form. Callers can check LastError or call EnsureSuccessStatusCode, which rethrows the
 * stored error before looking at any status.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Diagnostics.CodeAnalysis;
using Ixvevo.WsdDiscovery.Interfaces;

namespace Ixvevo.WsdDiscovery.Facades
{
    [ExcludeFromCodeCoverage]
    public class WindowsHttpResponseMessageFacade : Ixvevo.WsdDiscovery.Interfaces.IWindowsHttpResponseMessage
    {
        public WindowsHttpResponseMessageFacade(HttpResponseMessage response)
        {
            this._netResponseMessage = response;
            // Each facade is built only when its part exists; a missing one leaves its property null.
            if ((response != null) && (response.RequestMessage != null))
            {
                this._requestMessage = new WindowsHttpRequestMessageFacade(response.RequestMessage);
            }
            if ((response != null) && (response.Content != null))
            {
                this._content = new WindowsHttpContentFacade(response.Content);
            }
        }

        /// <summary>
        /// Builds the error form, which holds no response, request or content. Content and
        /// RequestMessage therefore return null, and the other accessors throw.
        /// </summary>
        public WindowsHttpResponseMessageFacade(Exception err)
        {
            LastError = err;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Disposes the response and both child facades; the request facade in turn
                // disposes the response's RequestMessage.
                if (disposing)
                {
                    if (this._netResponseMessage != null)
                    {
                        this._netResponseMessage.Dispose();
                    }
                    if (this._requestMessage != null)
                    {
                        this._requestMessage.Dispose();
                    }
                    if (this._content != null)
                    {
                        this._content.Dispose();
                    }
                }
                this._disposed = true;
            }
        }

        public IWindowsHttpResponseMessage EnsureSuccessStatusCode()
        {
            if (LastError != null)
            {
                throw LastError;
            }

            if (this._netResponseMessage != null)
            {
                // HttpResponseMessage.EnsureSuccessStatusCode throws HttpRequestException for a
                // non-2xx status and otherwise returns the same response. The returned facade
                // therefore wraps that same object, and disposing either facade disposes the
                // shared response.
                return new WindowsHttpResponseMessageFacade(this._netResponseMessage.EnsureSuccessStatusCode());
            }

            throw new InvalidOperationException();
        }

        public IWindowsHttpContent Content
        {
            get
            {
                return this._content;
            }
        }

        public IDictionary<string, string> Headers
        {
            get
            {
                if (this._netResponseMessage != null)
                {
                    // Only response headers are listed; content headers such as Content-Type
                    // belong to the content and are absent here.
                    return this._netResponseMessage.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                }
                throw new InvalidOperationException();
            }
        }
        
        public Uri LocationHeader
        {
            get
            {
                try
                {
                    if (this._netResponseMessage != null)
                    {
                        // The typed Location lookup can throw FormatException on a value it cannot
                        // parse, and the catch then falls back to the raw header text.
                        return this._netResponseMessage.Headers.Location;
                    }
                }
                catch (FormatException)
                {
                    if (!Headers.ContainsKey("Location"))
                    {
                        return null;
                    }

                    string location = Headers["Location"];
                    if (location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && location.Substring(7).Contains('/'))
                    {
                        location = location.Substring(location.IndexOf('/', 7));
                    }
                    else if (location.StartsWith("https://", StringComparison.OrdinalIgnoreCase) && location.Substring(8).Contains('/'))
                    {
                        location = location.Substring(location.IndexOf('/', 8));
                    }

                    // The fallback result is always a relative Uri, whereas the typed lookup can
                    // return an absolute one.
                    return new Uri(location, UriKind.Relative);
                }
                // Reached only when no response is wrapped, because a successful lookup returns
                // above.
                throw new InvalidOperationException();
            }
        }

        public bool IsSuccessStatusCode
        {
            get
            {
                if (this._netResponseMessage != null)
                {
                    return this._netResponseMessage.IsSuccessStatusCode;
                }
                throw new InvalidOperationException();
            }
        }

        public string ReasonPhrase
        {
            get
            {
                if (this._netResponseMessage != null)
                {
                    return this._netResponseMessage.ReasonPhrase;
                }
                throw new InvalidOperationException();
            }
            set
            {
                if (this._netResponseMessage != null)
                {
                    this._netResponseMessage.ReasonPhrase = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public IWindowsHttpRequestMessage RequestMessage
        {
            get
            {
                return this._requestMessage;
            }
            set
            {
                if (this._netResponseMessage != null && value != null)
                {
                    // Only the wrapped response's RequestMessage is replaced. The facade built in
                    // the constructor stays in _requestMessage, so the getter keeps returning it.
                    // A facade whose backing object is not an HttpRequestMessage stores null.
                    this._netResponseMessage.RequestMessage = value.GetBackingField() as HttpRequestMessage;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public int StatusCode
        {
            get
            {
                if (this._netResponseMessage != null)
                {
                    // The enum is cast to and from int, so the setter accepts any number; for
                    // example, 404 maps to HttpStatusCode.NotFound.
                    return (int)this._netResponseMessage.StatusCode;
                }
                throw new InvalidOperationException();
            }
            set
            {
                if (this._netResponseMessage != null)
                {
                    this._netResponseMessage.StatusCode = (HttpStatusCode)value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public string Version
        {
            get
            {
                if (this._netResponseMessage != null)
                {
                    return this._netResponseMessage.Version.ToString();
                }
                throw new InvalidOperationException();
            }
            set
            {
                if (this._netResponseMessage != null)
                {
                    this._netResponseMessage.Version = new Version(value);
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public object GetBackingField()
        {
            if (this._netResponseMessage != null)
            {
                return this._netResponseMessage;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Set only by the exception constructor, and null for every facade that wraps a response.
        /// </summary>
        public Exception LastError { get; private set; }

        public override string ToString()
        {
            // Produces a status line such as "HTTP/1.1 200 OK\r\n" with the reason upper-cased,
            // then one line per header and a closing blank line.
            string retVal = "HTTP/" + Version + " " + StatusCode + " " + ReasonPhrase.ToUpper() + "\r\n";
            retVal = Headers.Aggregate(retVal, (current, hdr) => current + (hdr.Key + ": " + hdr.Value + "\r\n"));
            retVal += "\r\n";
            return retVal;
        }

        private readonly HttpResponseMessage _netResponseMessage;
        private readonly WindowsHttpRequestMessageFacade _requestMessage;
        private readonly IWindowsHttpContent _content;
        private bool _disposed;
    }
}
