/*
 * Wraps HttpContent so that request bodies and response content can be read, and given headers,
 * through IWindowsHttpContent. When the wrapped content is null, the readers return null and the
 * setters do nothing. GetBackingField hands the wrapped HttpContent back to
 * WindowsHttpClientFacade, which casts it when sending POST and PUT requests. Disposing the
 * wrapper disposes the content.
 */
using Ixvevo.WsdDiscovery.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Ixvevo.WsdDiscovery.Facades
{
    /// <summary>
    /// WindowsHttpContentFacade
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WindowsHttpContentFacade : IWindowsHttpContent
    {
        #region Private variables 
        private readonly HttpContent _netHttpContent;
        private bool _disposed = false;
        #endregion

        #region Ctor

        public WindowsHttpContentFacade(HttpContent content)
        {
            _netHttpContent = content;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _netHttpContent?.Dispose();
                }

                _disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// ReadAsByteArrayAsync
        /// </summary>
        /// <returns></returns>
        public async Task<byte[]> ReadAsByteArrayAsync()
        {
            if (_netHttpContent != null)
            {
                // Buffers the whole body into memory before returning it.
                return await _netHttpContent.ReadAsByteArrayAsync();
            }
            return null;
        }

        /// <summary>
        /// ReadAsStringAsync
        /// </summary>
        /// <returns></returns>
        public async Task<string> ReadAsStringAsync()
        {
            if (_netHttpContent != null)
            {
                return await _netHttpContent.ReadAsStringAsync();
            }
            return null;
        }

        /// <summary>
        /// Headers
        /// </summary>
        public IDictionary<string, string> Headers
        {
            get
            {
                if (_netHttpContent != null)
                {
                    // A snapshot: headers with several values are joined with ", ", and edits to
                    // the dictionary are not written back.
                    return _netHttpContent.Headers.ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
                }
                return null;
            }
            set
            {
                if (_netHttpContent != null)
                {
                    if (value != null)
                    {
                        foreach (var pair in value)
                        {
                            // Adds to any values already present instead of replacing them.
                            // HttpContentHeaders throws for names that are not content headers or
                            // are not valid.
                            _netHttpContent.Headers.Add(pair.Key, new []{pair.Value});
                        }
                    }
                }
            }
        }

        public string ContentTypeHeader
        {
            get
            {
                // Returns only the media type, such as "application/soap+xml", and drops
                // parameters like charset.
                return _netHttpContent?.Headers.ContentType?.MediaType;
            }
            set
            {
                if (_netHttpContent != null)
                {
                    // Replaces the whole Content-Type with just the media type.
                    // MediaTypeHeaderValue throws for a null or badly formed value.
                    _netHttpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(value);
                }
            }
        }

        public object GetBackingField()
        {
            return _netHttpContent;
        }
    }
}
