// Stands in for: the printers on the network (started by Program or in-process by tests); today their WS-Discovery side.
namespace Stubs.Network
{
    /// <summary>
    /// Serves every network printer of the given network file on its loopback address until Stop.
    /// </summary>
    public class NetworkStandIn
    {
        private readonly WsdResponder _wsd;
        private readonly DownloadSite _site;

        public NetworkStandIn(string networkFilePath)
        {
            _wsd = new WsdResponder(networkFilePath);
            _site = new DownloadSite(networkFilePath);
        }

        public void Start()
        {
            _site.Start();
            _wsd.Start();
        }

        public void Stop()
        {
            _site.Stop();
            _wsd.Stop();
        }
    }
}
