namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// The RPC server an RpcClient speaks to.
    /// </summary>
    public class ServerInfo
    {
        public string EndpointName { get; }

        internal ServerInfo(string endpointName)
        {
            EndpointName = endpointName;
        }
    }
}
