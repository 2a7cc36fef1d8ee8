using Xunit;

// The engine stand-in keeps its objects, time and PlayerPrefs in statics, as the engine does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
