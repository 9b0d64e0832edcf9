using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// Strategy to call methods within a view model layer which encapsulate <see cref="Task"/> and long running operations.
    /// </summary>
    public class ViewModelAsyncOperationExecutor : ILongRunningOperationExecutor
    {
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "OL: Nested generic is required here.")]
        public Task<T> Execute<T>(Func<T> func, Action<Task<T>> callback, TaskScheduler synchronizationScheduler)
        {
            var task = new Task<T>(func);
            // Callback runs through synchronizationScheduler, e.g. the UI scheduler; func runs on
            // the default scheduler. The returned task excludes the callback.
            task.ContinueWith(callback, synchronizationScheduler);
            task.Start();

            return task;
        }
    }
}
