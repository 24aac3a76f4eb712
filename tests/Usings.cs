// The plug-in keeps static state (its config, the director, the caches), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
