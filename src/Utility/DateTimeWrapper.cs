using System;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// This DateTime provider calls the static DateTime methods of the .NET Framework.
    /// </summary>
    public class DateTimeWrapper : IDateTime
    {
        #region IDateTime Members

        /// <summary>
        /// Returns DateTime.Now.
        /// </summary>
        public DateTime Now
        {
            // Local time, read anew on every access.
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Returns a DateTime.Today.
        /// </summary>
        public DateTime Today
        {
            // Local date with the time part at midnight.
            get { return DateTime.Today; }
        }

        #endregion IDateTime Members
    }
}
