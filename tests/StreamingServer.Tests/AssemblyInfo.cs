using Xunit;

// The server keeps its state in singletons (ActivityLog, ConfigManager, the running core), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
