using Xunit;

// The tests share the RDP port 3389, the registry and the log file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
