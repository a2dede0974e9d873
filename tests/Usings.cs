global using Xunit;

// The Rhino document and the component server are shared by every test, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
