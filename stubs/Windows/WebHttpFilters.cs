// Stands in for the Windows platform API (WinRT projection): Windows.Web.Http.Filters, settings that
// the stand-in's HttpClient hands on to System.Net.Http.
namespace Windows.Web.Http.Filters
{
    public interface IHttpFilter
    {
    }

    public enum HttpCacheReadBehavior
    {
        MostRecent = 1
    }

    public enum HttpCacheWriteBehavior
    {
        NoCache = 1
    }

    public enum HttpCookieUsageBehavior
    {
        NoCookies = 1
    }

    public sealed class HttpCacheControl
    {
        internal HttpCacheControl()
        {
        }

        public HttpCacheReadBehavior ReadBehavior { get; set; }

        public HttpCacheWriteBehavior WriteBehavior { get; set; }
    }

    public sealed class HttpBaseProtocolFilter : IHttpFilter
    {
        public HttpCacheControl CacheControl { get; } = new HttpCacheControl();

        public HttpCookieUsageBehavior CookieUsageBehavior { get; set; }
    }
}
