using Xunit;

// The SDK keeps process-wide state (its log, the selected baseline, the console's last connection
// in the user registry), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
