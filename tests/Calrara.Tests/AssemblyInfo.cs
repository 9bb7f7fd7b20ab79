using Xunit;

// The app keeps its container, settings and mapper in static members.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
