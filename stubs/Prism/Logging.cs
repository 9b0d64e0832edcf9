// Stand-in for the logging interface of Prism 2 ("Microsoft.Practices.Composite.Logging"), which
// is not served here: the facade that EnterpriseLibraryLoggerAdapter implements, with only the
// members it uses.
namespace Microsoft.Practices.Composite.Logging
{
    /// <summary>
    /// The kind of a framework log message.
    /// </summary>
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn,
    }

    /// <summary>
    /// The priority of a framework log message.
    /// </summary>
    public enum Priority
    {
        None,
        High,
        Medium,
        Low,
    }

    /// <summary>
    /// Takes the framework's log messages.
    /// </summary>
    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}
