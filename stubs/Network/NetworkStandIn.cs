// Stands in for: the printers on the network (started by Program or in-process by tests); today their WS-Discovery side.
namespace Stubs.Network
{
    /// <summary>
    /// Serves every network printer of the given network file on its loopback address until Stop.
    /// </summary>
    public class NetworkStandIn
    {
        private readonly WsdResponder _wsd;

        public NetworkStandIn(string networkFilePath)
        {
            _wsd = new WsdResponder(networkFilePath);
        }

        public void Start()
        {
            _wsd.Start();
        }

        public void Stop()
        {
            _wsd.Stop();
        }
    }
}
