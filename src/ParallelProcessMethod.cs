/*
 * Lists the ways a parallel process may be run.
 */
namespace PublishingManager5
{
    public enum ParallelProcessMethod
    {
        Default,
        Synchronous,
        Asynchronous,
        WorkerThread
    }
}
