namespace Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers
{
    using System.Windows.Interop;

    /// <summary>
    /// Utility in order to access <see cref="ComponentDispatcher"/> from outside the layer
    /// in a reliable, testable way.
    /// </summary>
    public class ComponentDispatcherWrapper : IComponentDispatcher
    {
        /// <summary>
        ///     Pushes a modal dialog on to the stack.
        /// </summary>
        public void PushModal()
        {
            // Affects the calling thread's modal state; every PushModal must be matched by one
            // PopModal.
            ComponentDispatcher.PushModal();
        }

        /// <summary>
        ///     Removes a modal dialog from the stack.
        /// </summary>
        public void PopModal()
        {
            // Call once for each earlier PushModal on the same thread.
            ComponentDispatcher.PopModal();
        }
    }
}
