// The engine stand-in keeps global state (objects, time, scenes), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior (DisableTestParallelization = true)]
