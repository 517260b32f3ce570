// The module's static state (the model mapper's maps, the session serializer) is built once by the program's start;
// tests run one after another so that no two build it at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
