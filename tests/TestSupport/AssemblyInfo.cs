using Xunit;

// The settings, the service locator and the log folders are process-wide, so the tests run one
// after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
