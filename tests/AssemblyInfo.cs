using Xunit;

// Mono's Windows Forms runs one window system for the whole process: tests that open windows
// must not run side by side, so the collections run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
