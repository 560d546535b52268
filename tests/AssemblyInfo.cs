using Xunit;

// The orbit, delay and ephemeris stores are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
