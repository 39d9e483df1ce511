/*
 * States of a parallel process, which the upload run exposes as UploadingState.
 */
namespace PublishingManager5
{
    public enum ParallelProcessState
    {
        Idle,
        Running,
        Pausing,
        Paused,
        Canceling,
        Cancelled,
        Failed,
        Completed,
        Wait
    }
}
