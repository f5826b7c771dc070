using System;
using System.Diagnostics.Tracing;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Ixvevo.Bridge.Client.Utils
{
    /// <summary>
    /// Runs one command of a service behind an RPC endpoint and converts its result.
    /// </summary>
    public static class RpcClientUtil
    {
        /// <summary>
        /// RPC_S_SERVER_UNAVAILABLE: nothing answers on the endpoint.
        /// </summary>
        private const int RpcServerUnavailable = 1722;

        public static async Task<T> RunCustomCapabilityCommandAsync<T>(RpcClient client, UtilHelper utilHelper, EventSource logger, string serviceName, string requestJson, uint command)
        {
            // Command is a uint, so its number appears in the name, such as "WindowsNTService.3".
            string methodName = $"{serviceName}.{command}";
            JObject reply;
            try
            {
                reply = await client.SendCommandAsync(serviceName, command, requestJson).ConfigureAwait(false);
            }
            catch (Exception exp) when (exp is TimeoutException || exp is IOException)
            {
                // Only timeouts and IO failures count as an unreachable server and get code 1722,
                // with the cause kept as inner exception; other exceptions pass through unchanged.
                throw utilHelper.GenerateException(methodName, "the RPC server is unavailable", exp, RpcServerUnavailable, EventLevel.Error);
            }

            // A fault reported by the service is checked before the result, and its code selects
            // the table message.
            if (reply["errorCode"] != null)
            {
                throw utilHelper.GenerateException(methodName, (string)reply["errorMessage"], null, (int)reply["errorCode"], EventLevel.Error);
            }

            try
            {
                // Result holds JSON text that is parsed a second time: "true" becomes a bool, "4"
                // a uint. A missing or malformed result fails here.
                return JToken.Parse((string)reply["result"]).ToObject<T>();
            }
            catch (Exception exp)
            {
                // Conversion failures use code 0 at Warning level and keep the cause.
                throw utilHelper.GenerateException(methodName, exp.Message, exp, 0, EventLevel.Warning);
            }
        }
    }
}
