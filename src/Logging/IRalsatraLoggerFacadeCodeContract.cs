using System;
using System.Diagnostics.Contracts;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    /// <summary>
    ///     This class holds the Code Contracts for the <see cref="IRalsatraLoggerFacade" /> interface.
    /// </summary>
    /// <remarks>
    ///     <para>See the documentation of the Microsoft Code Contracts tools for more information.</para>
    ///     <para>
    ///         Do not put any real code into this class.
    ///     </para>
    /// </remarks>
    [ContractClassFor(typeof(IRalsatraLoggerFacade))]
    internal abstract class IRalsatraLoggerFacadeCodeContract : IRalsatraLoggerFacade
    {
        #region Implementation of IRalsatraLoggerFacade

        /// <summary>
        ///     Logs a message to the Ralsatra logger. The <paramref name="messageWrapper" /> may include language/culture specific
        ///     contents.
        /// </summary>
        /// <param name="level">The severity of the massage.</param>
        /// <param name="category">The category.</param>
        /// <param name="messageWrapper">The message object.</param>
        public void Log(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase messageWrapper)
        {
            // Callers must pass a level that is a declared member of RalsatraLogLevel, so a value
            // cast from an arbitrary integer breaks this precondition.
            Contract.Requires(Enum.IsDefined(typeof(RalsatraLogLevel), level));
            // The category must be a declared member of RalsatraLogCategory as well. The message
            // wrapper itself carries no condition here.
            Contract.Requires(Enum.IsDefined(typeof(RalsatraLogCategory), category));
        }

        /// <summary>
        ///     Logs an exception to the Ralsatra logger. The ToString() method of the <paramref name="ex" />
        ///     should print the cause and stacktrace of the exception.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="ex">The exception to log.</param>
        public void Log(RalsatraLogCategory category, Exception ex)
        {
            // Only the category is constrained for exception logging. No condition is placed on
            // the exception argument.
            Contract.Requires(Enum.IsDefined(typeof(RalsatraLogCategory), category));
        }

        /// <summary>
        ///     Checks if logging is enabled for a logging level and a category.
        /// </summary>
        /// <param name="level">The <see cref="RalsatraLogLevel" />.</param>
        /// <param name="category">The <see cref="RalsatraLogCategory" />.</param>
        /// <returns>True if logging is enabled, otherwise false.</returns>
        public bool IsLogEnabled(RalsatraLogLevel level, RalsatraLogCategory category)
        {
            // A contract class only carries conditions. This body states none, so any level and
            // category pair may be queried.
            return true;
        }

        #endregion
    }
}
