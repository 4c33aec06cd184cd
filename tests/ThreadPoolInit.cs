using System.Runtime.CompilerServices;

static class TestThreadPool
{
    // The tests wait on thread-pool threads (xunit runs them there) while the socket classes receive on
    // thread-pool continuations; on a two-core machine the pool grows too slowly for both, and a receive
    // could miss a test's 2 s wait. Enough threads up front keeps the waits meaningful.
    [ModuleInitializer]
    internal static void Init() => ThreadPool.SetMinThreads(32, 32);
}
