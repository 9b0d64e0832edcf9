namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    using System.Threading.Tasks;

    /// <summary>
    ///     A wrapper around the <see cref="TaskScheduler"/> class to facilitate mocking.
    /// </summary>
    public class TaskSchedulerProvider : Foundation.Utility.ITaskSchedulerProvider
    {
        /// <summary>
        ///     Gets a task scheduler which will cause tasks to be run on the Dispatcher thread.
        /// </summary>
        /// <returns>The task scheduler.</returns>
        public TaskScheduler GetFromCurrentSynchronizationContext()
        {
            // Throws InvalidOperationException when the calling thread has no
            // SynchronizationContext, so call it from the UI thread.
            return TaskScheduler.FromCurrentSynchronizationContext();
        }
    }
}
