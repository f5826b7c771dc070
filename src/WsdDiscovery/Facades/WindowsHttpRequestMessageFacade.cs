/*
 * Wraps an HttpRequestMessage behind the IWindowsHttpRequestMessage interface. Method, URI,
 * version and properties pass straight through to the wrapped request, and its headers are
 * flattened into a string dictionary. The constructor builds a content facade only when the
 * request has content, so Content stays null otherwise. Members that read or write the request
 * throw InvalidOperationException when the facade was built with null, except the Version setter,
 * which then does nothing. Disposing the facade disposes the wrapped request once, and later calls
 * are ignored.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Net.Http;
using System.Diagnostics.CodeAnalysis;
using Ixvevo.WsdDiscovery.Interfaces;
namespace Ixvevo.WsdDiscovery.Facades
{
    [ExcludeFromCodeCoverage]
    public class WindowsHttpRequestMessageFacade : Ixvevo.WsdDiscovery.Interfaces.IWindowsHttpRequestMessage
    {
        public WindowsHttpRequestMessageFacade(HttpRequestMessage request)
        {
            this._netRequestMessage = request;
            if ((request != null) && (request.Content != null))
            {
                this.Content = new WindowsHttpContentFacade(request.Content);
            }
        }
        public IWindowsHttpContent Content { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                // Only the wrapped request is released, and only on the explicit Dispose path; the
                // content facade held in Content is not disposed here.
                if (disposing && (this._netRequestMessage != null))
                {
                    this._netRequestMessage.Dispose();
                }
                this._disposed = true;
            }
        }
                
        public IDictionary<string, string> Headers
        {
            get
            {
                if (this._netRequestMessage != null)
                {
                    // Each header's values are joined with commas, so two Accept values "a" and
                    // "b" become "a,b". Content headers are not part of
                    // HttpRequestMessage.Headers, so they never appear here.
                    return this._netRequestMessage.Headers.ToDictionary(h => h.Key, h => string.Join(",", h.Value));
                }
                throw new InvalidOperationException();
            }
        }

        public HttpMethod Method
        {
            get
            {
                if (this._netRequestMessage != null)
                {
                    return this._netRequestMessage.Method;
                }
                throw new InvalidOperationException();
            }
            set
            {
                if (this._netRequestMessage != null)
                {
                    this._netRequestMessage.Method = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public IDictionary<string, object> Properties
        {
            get
            {
                if (this._netRequestMessage != null)
                {
                    return this._netRequestMessage.Properties;
                }
                throw new InvalidOperationException();
            }
        }

        public Uri RequestUri
        {
            get
            {
                if (this._netRequestMessage != null)
                {
                    return this._netRequestMessage.RequestUri;
                }
                throw new InvalidOperationException();
            }
            set
            {
                if (this._netRequestMessage != null)
                {
                    this._netRequestMessage.RequestUri = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public string Version
        {
            get
            {
                if (this._netRequestMessage != null)
                {
                    // A Version object renders as text such as "1.1". The setter parses the same
                    // form back with the Version constructor, which throws on text it cannot
                    // parse.
                    return this._netRequestMessage.Version.ToString();
                }
                throw new InvalidOperationException();
            }
            set
            {
                if (this._netRequestMessage != null)
                {
                    this._netRequestMessage.Version = new Version(value);
                }
            }
        }

        /// <summary>
        /// Hands out the raw HttpRequestMessage so other facades, such as the response facade's
        /// RequestMessage setter, can reach the underlying object.
        /// </summary>
        public object GetBackingField()
        {
            if (this._netRequestMessage != null)
            {
                return this._netRequestMessage;
            }
            throw new InvalidOperationException();
        }

        public override string ToString()
        {
            string retVal = Method + " " + RequestUri + " HTTP/" + Version + "\r\n";
            retVal = Headers.Aggregate(retVal, (current, hdr) => current + (hdr.Key + ": " + hdr.Value + "\r\n"));
            retVal += "\r\n";
            return retVal;  
        }

        private readonly HttpRequestMessage _netRequestMessage;
       
        private bool _disposed;
    }
}
