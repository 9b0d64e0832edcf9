using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// Strategy to call methods within a view model layer which encapsulate <see cref="Task"/> and long running operations.
    /// </summary>
    public class ViewModelSynchronousOperationExecutor : ILongRunningOperationExecutor
    {
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "OL: Nested generic is required here.")]
        public Task<T> Execute<T>(Func<T> func, Action<Task<T>> callback, TaskScheduler synchronizationScheduler)
        {
            var task = new Task<T>(func);
            // ExecuteSynchronously together with RunSynchronously runs both func and callback on
            // the calling thread before Execute returns.
            task.ContinueWith(callback, TaskContinuationOptions.ExecuteSynchronously);
            task.RunSynchronously();

            return task;
        }
    }
}
