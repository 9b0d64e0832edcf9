/*
 * Declares contracts for the foundation layer's services, with no implementations. The areas
 * covered are background workers, audit logging, repositories with units of work and transactions,
 * logging enums and sinks, session and authentication control, and signature checks for plain and
 * XML data. It also covers clock and task-scheduling abstractions, observable collections, help
 * display and WPF dispatcher wrappers. The data contracts nest: a factory creates a unit of work,
 * the unit of work starts a transaction, and the transaction is committed or rolled back. Both the
 * unit of work and the transaction are IDisposable, so their holders must dispose them. Several
 * wrappers mirror framework types so that callers can depend on an interface instead of the
 * concrete class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ralsatra.ApplicationFramework.Foundation.Data;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.ApplicationFramework.Internationalization;
using Ralsatra.QiaAuth.Model;
namespace Ralsatra.ApplicationFramework.Foundation.AsyncServices
{
    /// <summary>
    /// Start has two overloads, and only one passes an object, which matches the parameter type of
    /// DoWork. The interface is IDisposable, so whoever holds a worker must dispose it as well as
    /// stopping or joining it.
    /// </summary>
    public interface IWorkerThread : IDisposable
    {
        void DoWork(object data);

        void Start();

        void Join();

        void Start(object data);

        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "It is not a keyword in C#, only in VB (see MSDN).")]
        void Stop();
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.AuditTrailLogging
{
    /// <summary>
    /// Both methods take the acting user's id and a RalsatraMessage, and they differ only in
    /// whether the change is logged as a user change or a session change.
    /// </summary>
    public interface IAuditTrailLogger
    {
        void LogUserChanges(string userId, RalsatraMessage message);

        void LogSessionChanges(string userId, RalsatraMessage message);
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Data
{
    /// <summary>
    /// Disposable, so a transaction that was never committed or rolled back still has to be
    /// disposed by its holder.
    /// </summary>
    public interface IGenericTransaction : IDisposable
    {
        void Commit();

        void Rollback();
    }

    /// <summary>
    /// Adds typed-id lookup and entity operations on top of the untyped IRepository. TId fixes the
    /// key type, for example int in IUserRepository.
    /// </summary>
    public interface IRepositoryWithTypedId<TEntity, TId> : IRepository
    {
        TEntity GetById(TId id);

        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "DV: In this case a property would not state the same semantics. The underlying implementation causes a DB hit, which would not been expected by a standard property call.")]
        IQueryable<TEntity> GetAll();

        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "DV: In this case a property would not state the same semantics. The underlying implementation causes a DB hit, which would not been expected by a standard property call.")]
        IQueryable<TEntity> GetAllAsLinq();

        void SaveOrUpdate(TEntity entity);

        void Update(TEntity entity);

        void Delete(TEntity entity);
    }

    /// <summary>
    /// Transactions are started only from a unit of work, which itself comes from
    /// IUnitOfWorkFactory.Create.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        IGenericTransaction StartTransaction();
    }

    public interface IUnitOfWorkFactory
    {
        IUnitOfWork Create();
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    /// <summary>
    /// Flags enum whose combined members are bitwise ORs of the single bits. For example,
    /// MessageTextAndClassNameAndStackTrace is 1 | 2 | 4 = 7, and adding Header (8) gives 15.
    /// </summary>
    [Flags]
    public enum ExceptionOutputModes
    {
        None = 0,
        MessageText = 1,
        ClassName = 2,
        StackTrace = 4,
        Header = 8,
        MessageTextAndClassName = 3,
        MessageTextAndClassNameAndStackTrace = 7,
        MessageTextAndClassNameAndHeaderAndStackTrace = 15,
    }

    public interface ILogSink
    {
        void LogMessage(RalsatraLogEntry entry);
    }

    public interface IRalsatraLoggerFacade
    {
        void Log(RalsatraLogLevel level, RalsatraLogCategory category, RalsatraMessageBase messageWrapper);

        void Log(RalsatraLogCategory category, Exception ex);

        bool IsLogEnabled(RalsatraLogLevel level, RalsatraLogCategory category);
    }

    /// <summary>
    /// Three results, so a line that is not recognized is reported apart from one that is
    /// recognized but does not match.
    /// </summary>
    public enum LoglineMatch
    {
        Match,
        NoMatch,
        Unrecognized,
    }

    public enum RalsatraLogCategory
    {
        ApplicationFramework,
        WpfTrace,
        User,
        Presentation,
        Service,
        Persistence,
        HardwareCommunication,
        AuditTrail,
        Other,
    }

    /// <summary>
    /// Has members that RalsatraLogCategory lacks (Main, Error, IVD), so the numeric values of
    /// same-named members differ. ApplicationFramework is 0 as a category but 10 as a destination,
    /// so casting one enum to the other by number does not match names.
    /// </summary>
    public enum RalsatraLogDestination
    {
        Main,
        Error,
        IVD,
        Hardware,
        Other,
        Persistence,
        Service,
        User,
        Presentation,
        WpfTrace,
        ApplicationFramework,
    }

    /// <summary>
    /// No explicit values, so the members number from Critical = 0 up to None = 5, and a numeric
    /// comparison ranks more severe levels lower.
    /// </summary>
    public enum RalsatraLogLevel
    {
        Critical,
        Error,
        Warning,
        Information,
        Verbose,
        None,
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    public interface IPasswordGeneratorInfo
    {
        string ApplicationID { get; }

        bool CanRequestPasswordViaMail(string userName);
    }

    public interface IPermissionProvider
    {
        IEnumerable<string> GetPermissions(IEnumerable<string> roles);
    }

    /// <summary>
    /// CheckCredentials takes the same pin and fileName pair that
    /// ISessionController.StartNewServiceUserSession receives.
    /// </summary>
    public interface IServiceUserAuthenticationService
    {
        AuthenticationResult CheckCredentials(string pin, string fileName);

        AuthenticationResult UnlockServiceUserSession(string unlockPin, string sessionPin);

        string GetHashedPin(string pin);
    }

    /// <summary>
    /// A session is started either with a user name and PasswordWrapper or, for a service user,
    /// with a pin and file name. UnlockSession accepts only the user name and password form.
    /// </summary>
    public interface ISessionController
    {
        Session CurrentSession { get; }

        bool IsSessionActive { get; }

        bool IsSessionLocked { get; }

        AuthenticationResult StartNewSession(ApplicationMode applicationMode, string userName, PasswordWrapper password);

        AuthenticationResult StartNewServiceUserSession(ApplicationMode applicationMode, string pin, string fileName);

        AuthenticationResult UnlockSession(string userName, PasswordWrapper password);

        void LockSession();

        void EndSession();

        void NotifyUserActivity();

        bool CurrentUserHasPermission(string permission);

        void SendAuthenticationSuccessfulEvent();
    }

    /// <summary>
    /// The limit is passed on each Start call rather than held in a property, and expiry is
    /// reported through the Timeout event.
    /// </summary>
    public interface ITimeoutTimer : IDisposable
    {
        void Start(TimeSpan timeoutLimit);

        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "DV: Stop is a suitable name for the method. There is no risk to mix it up with the keyword stop.")]
        void Stop();

        void Reset();

        bool IsTimerRunning();

        event EventHandler<EventArgs> Timeout;
    }

    /// <summary>
    /// Combines the entity repository with the int-keyed one, so a user can be fetched by numeric
    /// id through GetById or by name through GetByUserName.
    /// </summary>
    public interface IUserRepository : IRepository<UserInfo>, IRepositoryWithTypedId<UserInfo, int>
    {
        UserInfo GetByUserName(string userName);
    }

    public enum RalsatraSessionState
    {
        SessionStarted,
        SessionEnded,
        SessionLocked,
        SessionUnlocked,
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Services
{
    public interface IPersistenceExceptionLoggerService
    {
        void GenerateAuditTrailForPersistenceException();

        void SaveAuditTrailForPersistenceException();
    }

    /// <summary>
    /// VerifySignature either works from a file path or checks inputData against a signature string
    /// given separately.
    /// </summary>
    public interface IQiasymphonySignerService
    {
        bool VerifySignature(string filePath);

        bool VerifySignature(string inputData, string signature);

        string StripSignature(string inputData);

        [SuppressMessage("Microsoft.Naming", "CA1702:IdentifiersShouldBeCasedCorrectly", Justification = "KM: Naming is forced by domain terminology.")]
        string GetQiaSymphonySignatureLine(string inputData);

        [SuppressMessage("Microsoft.Naming", "CA1702:IdentifiersShouldBeCasedCorrectly", Justification = "KM: Naming is forced by domain terminology.")]
        string GetQiaSymphonySignature(string inputData);
    }

    /// <summary>
    /// Each operation exists for an in-memory XDocument and for a file path. The XDocument overload
    /// of SignXmlDocument returns a document, while the path overload returns nothing.
    /// </summary>
    public interface IXmlSignatureService
    {
        XDocument SignXmlDocument(XDocument xmlDocument, System.Security.Cryptography.RSA key);

        void SignXmlDocument(string filePath, System.Security.Cryptography.RSA key);

        bool IsSignatureValid(XDocument xmlDocument, System.Security.Cryptography.RSA key);

        bool IsSignatureValid(string filePath, System.Security.Cryptography.RSA key);

        XDocument StripSignature(XDocument xmlDocument);

        [SuppressMessage("Microsoft.Design", "CA1021", Justification = "DV: In this case the out parameter is intended to inform the client about a successful validation and provide him the stripped document.")]
        bool ValidateAndStripSignature(XDocument xmlDocument, System.Security.Cryptography.RSA key, out XDocument xmlDocumentWithoutSignature);
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Utility
{
    /// <summary>
    /// Exposes Now and Today as properties, so code can read the clock through an interface that
    /// can be substituted.
    /// </summary>
    public interface IDateTime
    {
        DateTime Now { get; }

        DateTime Today { get; }
    }

    /// <summary>
    /// The callback receives the Task&lt;T&gt; itself rather than a T, so it can examine a fault or
    /// cancellation as well as a result. The TaskScheduler parameter has the same type that
    /// ITaskSchedulerProvider returns for the current synchronization context.
    /// </summary>
    public interface ILongRunningOperationExecutor
    {
        [SuppressMessage("Microsoft.Design", "CA1006", Justification = "DV: Nested generic is required here.")]
        Task<T> Execute<T>(Func<T> func, Action<Task<T>> callback, TaskScheduler synchronizationScheduler);
    }

    public interface ITaskSchedulerProvider
    {
        [SuppressMessage("Microsoft.Design", "CA1024", Justification = "DV: This is a wrapper around a library call and is therefore implemented analog to the library's interface.")]
        TaskScheduler GetFromCurrentSynchronizationContext();
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Utility.Collections
{
    /// <summary>
    /// Non-generic counterpart of the generic interface below. In both, RemoveRange returns a bool
    /// while AddRange returns nothing.
    /// </summary>
    public interface IRalsatraObservableCollection : ICollection, System.Collections.Specialized.INotifyCollectionChanged
    {
        void AddRange(IEnumerable items);

        bool RemoveRange(IEnumerable items);
    }

    public interface IRalsatraObservableCollection<T> : ICollection<T>, System.Collections.Specialized.INotifyCollectionChanged, System.ComponentModel.INotifyPropertyChanged
    {
        void AddRange(IEnumerable<T> items);

        bool RemoveRange(IEnumerable<T> items);
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Utility.ContextHelp
{
    /// <summary>
    /// AddGlobalContext registers a HelpMenuEntry with a path, culture key and default topic.
    /// ShowHelpFile and ShowHelpTopic both take a global context string, and ShowHelpTopic also
    /// takes a topic.
    /// </summary>
    public interface IHelpWrapper
    {
        IList<HelpMenuEntry> HelpMenuEntries { get; }

        void AddGlobalContext(HelpMenuEntry helpMenuEntry, string path, string cultureKey, string defaultTopic);

        void ShowHelp();

        void ShowHelpFile(string globalContext);

        void ShowHelpTopic(string globalContext, string topic);

        void CreateHelpFilePool();
    }
}
namespace Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers
{
    public interface IComponentDispatcher
    {
        void PushModal();

        void PopModal();
    }

    /// <summary>
    /// Mirrors dispatcher members using the WPF types DispatcherPriority, DispatcherOperation and
    /// DispatcherFrame, so calling code can be written against this interface.
    /// </summary>
    public interface IDispatcher
    {
        bool HasShutdownStarted { get; }

        bool HasShutdownFinished { get; }

        System.Threading.Thread Thread { get; }

        object Invoke(System.Windows.Threading.DispatcherPriority priority, Delegate method);

        object Invoke(Delegate method, params object[] args);

        System.Windows.Threading.DispatcherOperation BeginInvoke(Delegate method, params object[] args);

        System.Windows.Threading.DispatcherOperation BeginInvoke(System.Windows.Threading.DispatcherPriority priority, Delegate method, params object[] args);

        void PushFrame(System.Windows.Threading.DispatcherFrame dispatcherFrame);
    }

    /// <summary>
    /// Interval and DispatcherPriority are settable, and Tick uses the non-generic EventHandler.
    /// </summary>
    public interface IDispatcherTimer
    {
        event EventHandler Tick;

        void Start();

        [SuppressMessage("Microsoft.Naming", "CA1716", Justification = "DV: Stop is the name in the original DispatcherTimer. Hence, it should be the name in the wrapper, too.")]
        void Stop();

        TimeSpan Interval { get; set; }

        System.Windows.Threading.DispatcherPriority DispatcherPriority { get; set; }
    }
}
