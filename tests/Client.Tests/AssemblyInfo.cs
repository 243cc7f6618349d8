using Xunit;

// PlayerPrefs, PortMessage's buffer and GameLoggingManager are static: no parallel runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
