namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    using System;

    /// <summary>
    /// Event arguments for the <see cref="ObservedInstanceChanged"/> event.
    /// </summary>
    public class ObservedInstanceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The changed path.
        /// </summary>
        private readonly string changedPath;

        /// <summary>
        /// The instance that is being observed.
        /// </summary>
        private readonly object observedInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservedInstanceChangedEventArgs"/> class.
        /// </summary>
        /// <param name="observedInstance">The observed instance.</param>
        /// <param name="changedPath">The changed path.</param>
        public ObservedInstanceChangedEventArgs(object observedInstance, string changedPath)
        {
            // Neither value is checked for null. Both are stored as given and never change
            // afterwards.
            this.changedPath = changedPath;
            this.observedInstance = observedInstance;
        }

        /// <summary>
        /// Gets the observed instance.
        /// </summary>
        /// <value>
        /// The observed instance.
        /// </value>
        public object ObservedInstance
        {
            get
            {
                // This is the object whose change was observed, not necessarily the object that
                // owns the changed property.
                return this.observedInstance;
            }
        }

        /// <summary>
        /// Gets the path of the changed property.
        /// </summary>
        /// <value>
        /// The changed path.
        /// </value>
        public string ChangedPath
        {
            get
            {
                // May be null, since the constructor accepts any value.
                return this.changedPath;
            }
        }
    }
}
