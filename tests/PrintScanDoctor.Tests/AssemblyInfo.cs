using Xunit;

// Every test shares one stand-in PC, one service endpoint and the printers' loopback addresses.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
