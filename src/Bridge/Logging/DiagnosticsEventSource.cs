using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// Event source of the Bridge client's RPC calls and their failures.
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-Diagnostics")]
    public sealed class DiagnosticsEventSource : EventSource
    {
        public static DiagnosticsEventSource Log { get; } = new DiagnosticsEventSource();

        private DiagnosticsEventSource()
        {
        }
    }
}
