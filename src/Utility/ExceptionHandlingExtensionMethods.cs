using System;

namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// This class contains extension methods that are related to Exception- and Inner-Exception-Handling.
    /// </summary>
    public static class ExceptionHandlingExtensionMethods
    {
        /// <summary>
        /// Determines whether the given instance implements the specified exception or contains and inner exception of the specified
        /// type. (Recursive Check in the errorStack)
        /// </summary>
        /// <typeparam name="T"> expected exception type </typeparam>
        /// <param name="exception"> given exception instance </param>
        /// <param name="maximumNestingLevel"> How deep to search for the exception type </param>
        /// <returns> Bool value </returns>
        public static bool IsOrContainsExceptionOfType<T>(this Exception exception, int maximumNestingLevel) where T : Exception
        {
            // Level 0 checks only this exception, level 1 also its direct inner one, and level 2
            // one more below. A negative level returns false at once.
            return IsOrContainsException(exception, typeof(T), maximumNestingLevel);
        }

        /// <summary>
        /// Determines whether the given instance contains an exception of the specified type.  If the supplied exception is of the
        /// matching type, it will return true.
        /// </summary>
        /// <param name="exception"> given exception instance </param>
        /// <returns>
        /// Bool value
        /// </returns>
        public static bool IsOrContainsExceptionOfType<T>(this Exception exception) where T : Exception
        {
            // No depth limit here: the chain is walked until InnerException is null, with one
            // recursive call per level.
            return IsOrContainsException(exception, typeof(T));
        }

        /// <summary>
        /// The is or contains exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="exceptionTypeToFind">
        /// The exception type to find.
        /// </param>
        /// <param name="maximumNestingLevel">
        /// The maximum nesting level.
        /// </param>
        /// <returns>
        /// The is or contains exception.
        /// </returns>
        private static bool IsOrContainsException(Exception exception, Type exceptionTypeToFind, int maximumNestingLevel)
        {
            if (maximumNestingLevel < 0)
            {
                return false;
            }

            if (exception == null)
            {
                return false;
            }

            // This is an exact type match, so a derived type does not count: searching for
            // ArgumentException does not match an ArgumentNullException.
            if (exception.GetType() == exceptionTypeToFind)
            {
                return true;
            }

            // Only the InnerException chain is followed; for an AggregateException that is just
            // its first inner exception.
            return IsOrContainsException(exception.InnerException, exceptionTypeToFind, maximumNestingLevel - 1);
        }

        /// <summary>
        /// The is or contains exception.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="exceptionTypeToFind">
        /// The exception type to find.
        /// </param>
        /// <returns>
        /// The is or contains exception.
        /// </returns>
        private static bool IsOrContainsException(Exception exception, Type exceptionTypeToFind)
        {
            if (exception == null)
            {
                return false;
            }

            // An exact type match here as well; derived types are not found.
            if (exception.GetType() == exceptionTypeToFind)
            {
                return true;
            }

            return IsOrContainsException(exception.InnerException, exceptionTypeToFind);
        }
    }
}
