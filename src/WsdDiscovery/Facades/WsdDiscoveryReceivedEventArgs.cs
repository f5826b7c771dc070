/*
 * Carries the device built from a discovery reply to event handlers.
 */
using Ixvevo.WsdDiscovery.Interfaces;

namespace Ixvevo.WsdDiscovery.Facades
{
    using System;

    public class WsdDiscoveryReceivedEventArgs : EventArgs, IWsdDiscoveryReceivedEventArgs
    {
        public IWsdDiscoveredDevice Device { get; set; }
    }
}
