using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Logging
{
    /// <summary>
    /// Event source of the Bridge client's request objects (argument checks before a call).
    /// </summary>
    [EventSource(Name = "Ixvevo-Bridge-SystemInformation")]
    public sealed class SystemInformationEventSource : EventSource
    {
        public static SystemInformationEventSource Log { get; } = new SystemInformationEventSource();

        private SystemInformationEventSource()
        {
        }
    }
}
