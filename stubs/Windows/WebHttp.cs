// Stands in for the Windows platform API (WinRT projection): Windows.Web.Http, handing requests on
// to System.Net.Http.
using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Web.Http.Filters;
using NetHttp = System.Net.Http;

namespace Windows.Web.Http
{
    /// <summary>
    /// HTTP status codes by their numbers.
    /// </summary>
    public enum HttpStatusCode
    {
        Ok = 200,
        Accepted = 202,
        Unauthorized = 401,
        Forbidden = 403
    }

    public enum HttpCompletionOption
    {
        ResponseHeadersRead = 1
    }

    public enum HttpResponseMessageSource
    {
        Network = 2
    }

    public struct HttpProgress
    {
    }

    public sealed class HttpMethod
    {
        private HttpMethod(string method)
        {
            Method = method;
        }

        public static HttpMethod Get { get; } = new HttpMethod("GET");

        internal string Method { get; }
    }

    public sealed class HttpRequestMessage
    {
        public HttpRequestMessage(HttpMethod method, Uri uri)
        {
            Method = method;
            RequestUri = uri;
        }

        internal HttpMethod Method { get; }

        internal Uri RequestUri { get; }
    }

    public interface IHttpContent
    {
        IAsyncOperationWithProgress<string, ulong> ReadAsStringAsync();

        IAsyncOperationWithProgress<IInputStream, ulong> ReadAsInputStreamAsync();
    }

    public sealed class HttpResponseMessage
    {
        private readonly NetHttp.HttpResponseMessage response;

        internal HttpResponseMessage(NetHttp.HttpResponseMessage response)
        {
            this.response = response;
            Content = new HttpContent(response.Content);
        }

        public bool IsSuccessStatusCode
        {
            get { return response.IsSuccessStatusCode; }
        }

        public HttpResponseMessageSource Source
        {
            // Always Network, unlike Windows, which gives Cache for responses served from its
            // cache.
            get { return HttpResponseMessageSource.Network; }
        }

        public IHttpContent Content { get; }
    }

    internal sealed class HttpContent : IHttpContent
    {
        private readonly NetHttp.HttpContent content;

        internal HttpContent(NetHttp.HttpContent content)
        {
            this.content = content;
        }

        public IAsyncOperationWithProgress<string, ulong> ReadAsStringAsync()
        {
            return AsyncOperation.Run<string, ulong>(() => content.ReadAsStringAsync());
        }

        public IAsyncOperationWithProgress<IInputStream, ulong> ReadAsInputStreamAsync()
        {
            return AsyncOperation.Run<IInputStream, ulong>(async () => new StreamAdapter(await content.ReadAsStreamAsync()));
        }
    }

    public sealed class HttpClient : IDisposable
    {
        private readonly NetHttp.HttpClient client;

        public HttpClient() : this(new HttpBaseProtocolFilter())
        {
        }

        /// <summary>
        /// The filter's cookie setting goes to the handler; System.Net.Http keeps no cache, so the
        /// cache settings hold already.
        /// </summary>
        public HttpClient(IHttpFilter filter)
        {
            var handler = new NetHttp.HttpClientHandler();
            // Any filter other than HttpBaseProtocolFilter throws InvalidCastException here,
            // unlike Windows, which accepts any IHttpFilter.
            handler.UseCookies = ((HttpBaseProtocolFilter)filter).CookieUsageBehavior != HttpCookieUsageBehavior.NoCookies;
            client = new NetHttp.HttpClient(handler);
        }

        public IAsyncOperationWithProgress<HttpResponseMessage, HttpProgress> SendRequestAsync(HttpRequestMessage request, HttpCompletionOption completionOption)
        {
            return AsyncOperation.Run<HttpResponseMessage, HttpProgress>(async () =>
            {
                var message = new NetHttp.HttpRequestMessage(new NetHttp.HttpMethod(request.Method.Method), request.RequestUri);
                return new HttpResponseMessage(await client.SendAsync(message, (NetHttp.HttpCompletionOption)completionOption));
            });
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
