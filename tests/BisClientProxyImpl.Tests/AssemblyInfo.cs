using Xunit;

// The logger, the tracer and the service locator are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
