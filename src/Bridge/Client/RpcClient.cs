using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvevo.Bridge.Client
{
    /// <summary>
    /// Client of an RPC endpoint of the elevated service on this PC. The endpoint is a local named
    /// pipe of the endpoint's name; one call is one connection carrying one request line (service
    /// name, command id, request JSON) and one reply line (result JSON, or error code and message).
    /// </summary>
    public class RpcClient
    {
        /// <summary>
        /// A service that is running accepts at once; past this the server counts as unavailable.
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 1000;

        private readonly string endpointName;

        public ServerInfo RpcServerInfo { get; }

        private RpcClient(string endpointName)
        {
            this.endpointName = endpointName;
            RpcServerInfo = new ServerInfo(endpointName);
        }

        public static RpcClient GetClientForEndpoint(string endpointName)
        {
            return new RpcClient(endpointName);
        }

        /// <summary>
        /// Sends one command and returns the reply object: "result" holds the result JSON, or
        /// "errorCode" and "errorMessage" the service's failure. Throws TimeoutException or
        /// IOException when no server answers on the endpoint.
        /// </summary>
        internal async Task<JObject> SendCommandAsync(string serviceName, uint command, string requestJson)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", endpointName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                await pipe.ConnectAsync(ConnectTimeoutMilliseconds).ConfigureAwait(false);
                StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                StreamReader reader = new StreamReader(pipe, Encoding.UTF8);
                JObject request = new JObject
                {
                    ["service"] = serviceName,
                    ["command"] = command,
                    ["request"] = requestJson
                };
                await writer.WriteLineAsync(request.ToString(Formatting.None)).ConfigureAwait(false);
                string reply = await reader.ReadLineAsync().ConfigureAwait(false);
                if (reply == null)
                {
                    throw new IOException($"endpoint {endpointName} closed the connection without a reply");
                }
                return JObject.Parse(reply);
            }
        }
    }
}
