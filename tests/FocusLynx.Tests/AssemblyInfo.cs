using Xunit;

// The hub library keeps its hubs, settings paths and discovery cache in static members, so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
