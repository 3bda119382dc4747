using Xunit;

// The engine stand-in and the game keep global state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
