namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Microsoft.Practices.Composite.Events;

    using Ralsatra.ApplicationFramework.Foundation;
    using Ralsatra.ApplicationFramework.Foundation.Logging;
    using Ralsatra.ApplicationFramework.Foundation.Resources;
    using Ralsatra.ApplicationFramework.Foundation.Security;
    using Ralsatra.ApplicationFramework.Foundation.Services;
    using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
    using Ralsatra.ApplicationFramework.Internationalization;
    using Ralsatra.QiaAuth.Model;

    using Stateless;

    /// <summary>
    /// Dummy session controller class.
    /// Necessary for Admin but no UM is in the game for this clients.
    ///
    /// The original session controller implements all session states, metods and checks everything without performing authentication calls.
    /// </summary>
    public class DummySessionController : ServiceBase, ISessionController
    {
        #region Fields

        private readonly IUserRepository userRepository;
        private readonly ITimeoutTimer timeoutTimer;

        /// <summary>
        /// Single source of truth for the session state (NoSession, OpenSession, LockedSession).
        /// The public methods check or fire its triggers, and the entry actions set up in
        /// ConfigureStateMachine do the timer, session and event work.
        /// </summary>
        private StateMachine<SessionControllerState, SessionControllerStateTrigger> stateMachine;
        /// <summary>
        /// Passes the StartNewSession arguments to the OpenSession entry action, because Fire takes
        /// no arguments here. It must be set before StartSession is fired.
        /// </summary>
        private StartSessionTriggerParameter startSessionTriggerParameter;
        private UserInfo dummyUser;
        private Session currentSession;
        private bool disposed;
        #endregion

        private void CreateDummyUser()
        {
            dummyUser = new UserInfo(Guid.Empty.ToString(), DateTime.Now, true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DummySessionController" /> class.
        /// </summary>
        /// <param name="eventAggregator">Instance of the event aggregator.</param>
        /// <param name="logger">Instance of the logger.</param>
        /// <param name="userRepository">User repository instance.</param>
        /// <param name="timeoutTimer">Timeout timer instance.</param>
        public DummySessionController(IEventAggregator eventAggregator, IRalsatraLoggerFacade logger, IUserRepository userRepository, ITimeoutTimer timeoutTimer)
            : base(eventAggregator, logger)
        {
            this.userRepository = userRepository;
            this.timeoutTimer = timeoutTimer;
            // The timer's Timeout locks the session through OnTimeout. This subscription is
            // removed again in Dispose.
            this.timeoutTimer.Timeout += this.OnTimeout;
            // The machine starts in NoSession without running that state's entry actions. So
            // construction publishes no SessionEnded event and does not stop the timer.
            this.ConfigureStateMachine();
            CreateDummyUser();
        }

        #region Properties

        /// <summary>
        /// Gets the current session or null if there is none.
        /// </summary>
        public Session CurrentSession
        {
            get { return this.currentSession; }
            private set { this.currentSession = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts a new session for a user and a selected application mode.
        /// </summary>
        /// <param name="applicationMode">Defines the application mode.</param>
        /// <param name="userName">The user name (either a user name or a display name).</param>
        /// <param name="password">The password.</param>
        /// <returns>
        ///   <para>If the login was successful:
        ///     <list type="bullet">
        ///       <item>A session is available via <see cref="P:CurrentSession" />.</item>
        ///       <item>The <see cref="P:AuthenticationResult.Status" /> property of the result is set to <see cref="F:Ralsatra.QiaAuth.Model.AuthenticationStatus.Success" />.</item>
        ///       <item>The <see cref="T:SessionStateChangedEvent" /> is fired with <see cref="F:SessionStateChangedEventArgument.SessionStarted" />.</item>
        ///     </list>
        ///   </para>
        ///   <para>Otherwise:
        ///     <list type="bullet">
        ///       <item>The session is not available (<see cref="P:CurrentSession" /> is <see langword="null" />).</item>
        ///       <item>The <see cref="P:AuthenticationResult.Status" /> property indicates what went wrong.</item>
        ///       <item>The <see cref="T:SessionStateChangedEvent" /> is not fired.</item>
        ///     </list>
        ///   </para>
        /// </returns>
        public Ralsatra.QiaAuth.Model.AuthenticationResult StartNewSession(ApplicationMode applicationMode, string userName, PasswordWrapper password)
        {
            // Starting is allowed from NoSession and from LockedSession. From LockedSession the
            // new session replaces the locked one without an unlock.
            if (this.stateMachine.State != SessionControllerState.NoSession && this.stateMachine.State != SessionControllerState.LockedSession)
            {
                throw new InvalidOperationException(TechnicalMessages.SessionController_CannotStartNewSessionException);
            }

            // Authenticate always reports success, so every call that passes the state check opens
            // a session.
            AuthenticationResult result = this.Authenticate(applicationMode, userName, password);
            if (result.Status == AuthenticationStatus.Success)
            {
                // Must be assigned before Fire, because the OpenSession entry action reads it to
                // build CurrentSession.
                this.startSessionTriggerParameter = new StartSessionTriggerParameter
                {
                    UserInformation = result.UserInformation,
                    Mode = applicationMode
                };
                // Runs the OpenSession entry actions in order: log the state, create
                // CurrentSession, start the timer with a one-day limit, then publish
                // SessionStarted.
                this.stateMachine.Fire(SessionControllerStateTrigger.StartSession);
            }

            return result;
        }

        /// <summary>
        /// Starts a new service user session for a user and a selected application mode.
        /// </summary>
        /// <param name="applicationMode">Defines the application mode.</param>
        /// <param name="pin">The PIN of the service using.</param>
        /// <param name="fileName">The name of the file to authenticate with off-line authentication.</param>
        /// <returns>
        /// <para>
        /// If the login was successful:
        /// <list type="bullet">
        /// <item>
        /// A session is available via <see cref="P:CurrentSession" />.
        /// </item>
        /// <item>
        /// The <see cref="P:AuthenticationResult.Status" /> property of the result is set to <see cref="F:Ralsatra.QiaAuth.Model.AuthenticationStatus.Success" />.
        /// </item>
        /// <item>
        /// The <see cref="T:SessionStateChangedEvent" /> is fired with <see cref="F:SessionStateChangedEventArgument.SessionStarted" />.
        /// </item>
        /// </list>
        /// </para>
        /// <para>
        /// Otherwise:
        /// <list type="bullet">
        /// <item>
        /// The session is not available (<see cref="P:CurrentSession" /> is <see langword="null" />).
        /// </item>
        /// <item>
        /// The <see cref="P:AuthenticationResult.Status" /> property indicates what went wrong.
        /// </item>
        /// <item>
        /// The <see cref="T:SessionStateChangedEvent" /> is not fired.
        /// </item>
        /// </list>
        /// </para>
        /// </returns>
        public Ralsatra.QiaAuth.Model.AuthenticationResult StartNewServiceUserSession(ApplicationMode applicationMode, string pin, string fileName)
        {
            // Same state rule as StartNewSession. The PIN and file name are never checked.
            if (this.stateMachine.State != SessionControllerState.NoSession && this.stateMachine.State != SessionControllerState.LockedSession)
            {
                throw new InvalidOperationException(TechnicalMessages.SessionController_CannotStartNewSessionException);
            }

            AuthenticationResult result = this.Authenticate(applicationMode, pin, fileName);
            if (result.Status == AuthenticationStatus.Success)
            {
                this.startSessionTriggerParameter = new StartSessionTriggerParameter
                {
                    UserInformation = result.UserInformation,
                    Mode = applicationMode
                };
                this.stateMachine.Fire(SessionControllerStateTrigger.StartSession);
            }

            return result;
        }

        /// <summary>
        /// Checks if a user has the same or more rights than the current user for a selected application mode.
        /// The selected user must be active for the selected application mode.
        /// </summary>
        /// <param name="userName">>The user name (either a user name or a display name).</param>
        /// <param name="passwordWrapper">The password.</param>
        /// <returns><c>true</c> if the selected has these rights, <c>false</c> if not.</returns>
        /// <exception cref="InvalidOperationException">Thrown if there is no current session.</exception>
        public Ralsatra.QiaAuth.Model.AuthenticationResult HasMoreOrEqualRightsThanCurrentUser(string userName, PasswordWrapper passwordWrapper)
        {
            if (this.stateMachine.State != SessionControllerState.OpenSession)
            {
                throw new InvalidOperationException(TechnicalMessages.SessionController_CannotCheckRightsException);
            }

            // CurrentSession is not null here. OpenSession is only entered through StartSession or
            // UnlockSession, and the session is kept while locked.
            return this.Authenticate(this.CurrentSession.Mode, userName, passwordWrapper);
        }

        /// <summary>
        /// Ends the current session.
        /// </summary>
        public void EndSession()
        {
            // EndSession is permitted only from OpenSession. A locked session must be unlocked or
            // replaced before it can end, and from NoSession or LockedSession this throws.
            if (!this.stateMachine.CanFire(SessionControllerStateTrigger.EndSession))
            {
                throw new InvalidOperationException(TechnicalMessages.SessionController_CannotEndSessionException);
            }
            // Entering NoSession stops the timer, clears CurrentSession and publishes
            // SessionEnded.
            this.stateMachine.Fire(SessionControllerStateTrigger.EndSession);
        }

        /// <summary>
        /// Try to authenticate a user and unlock the current session.
        /// The unlocking only happens if the credentials have a higher or equal level than the credentials of the current session.
        /// </summary>
        /// <param name="userName">The user name (either a user name or a display name).</param>
        /// <param name="password">The password.</param>
        /// <returns>
        /// <para>If the unlock was successful:
        /// <list type="bullet">
        /// <item>The <see cref="P:AuthenticationResult.Status" /> property of the result is set to <see cref="F:Ralsatra.QiaAuth.Model.AuthenticationStatus.Success" />.</item>
        /// <item>If the user has a higher rights level than the current session the current session is replaced by a new one.</item>
        /// <item>The session unlock is done.</item>
        /// <item>The <see cref="T:SessionStateChangedEvent" /> is fired with <see cref="F:SessionStateChangedEventArgument.SessionUnlocked" />.</item>
        /// </list>
        /// </para>
        /// <para>Otherwise:
        /// <list type="bullet">
        /// <item>The <see cref="P:AuthenticationResult.Status" /> property indicates what went wrong.</item>
        /// <item>The <see cref="T:SessionStateChangedEvent" /> is not fired.</item>
        /// </list>
        /// </para>
        /// </returns>
        public AuthenticationResult UnlockSession(string userName, PasswordWrapper password)
        {
            // Only LockedSession permits UnlockSession, so CurrentSession is set for the name
            // check below.
            if (!this.stateMachine.CanFire(SessionControllerStateTrigger.UnlockSession))
            {
                throw new InvalidOperationException(TechnicalMessages.SessionController_CannotUnlockSessionException);
            }

            // Only the user who owns the current session can unlock it. Any other name throws
            // before authentication.
            if (userName != this.CurrentSession.CurrentUser.UserName)
            {
                // Dummy Session Controller only considers one user
                throw new NotImplementedException();
            }

            AuthenticationResult authenticationResult = this.Authenticate(this.CurrentSession.Mode, userName, password);
            if (authenticationResult.Status == AuthenticationStatus.Success)
            {
                // Unlocking keeps the existing session. The UnlockSession entry action restarts
                // the timer and publishes SessionUnlocked.
                this.stateMachine.Fire(SessionControllerStateTrigger.UnlockSession);
            }

            return authenticationResult;
        }

        /// <summary>
        /// Locks the current session.
        /// </summary>
        public void LockSession()
        {
            // LockSession is permitted only from OpenSession.
            if (!this.stateMachine.CanFire(SessionControllerStateTrigger.LockSession))
            {
                throw new InvalidOperationException(TechnicalMessages.SessionController_CannotUnlockSessionException);
            }

            this.stateMachine.Fire(SessionControllerStateTrigger.LockSession);
        }

        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            // Raised by the timer when its limit is reached. Entering LockedSession stops the
            // timer.
            this.stateMachine.Fire(SessionControllerStateTrigger.LockSession);
        }

        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "This warning will disappear as soon as there is a real implementation.")]
        private AuthenticationResult Authenticate(ApplicationMode applicationMode, string userName, PasswordWrapper password)
        {
            // Ignores every argument and always returns success with a fixed user and the two
            // access restrictions below.
            return new AuthenticationResult(AuthenticationStatus.Success, new UserInfo(Guid.Empty.ToString(), DateTime.Now, true),
                new string[] { Ralsatra.ApplicationFramework.Security.SecurityAccessRestriction.SampleEntityAddEditDelete, Ralsatra.ApplicationFramework.Security.SecurityAccessRestriction.AssayEntityAddEditDelete });
        }

        [SuppressMessage("Microsoft.Usage", "CA1801", Justification = "This warning will disappear as soon as there is a real implementation.")]
        private AuthenticationResult Authenticate(ApplicationMode applicationMode, string pin, string filename)
        {
            // Same fixed success result as the user name overload.
            return new AuthenticationResult(AuthenticationStatus.Success, new UserInfo(Guid.Empty.ToString(), DateTime.Now, true),
                new string[] { Ralsatra.ApplicationFramework.Security.SecurityAccessRestriction.SampleEntityAddEditDelete, Ralsatra.ApplicationFramework.Security.SecurityAccessRestriction.AssayEntityAddEditDelete });
        }

        /// <summary>
        /// Gets a value indicating whether there is a current session.
        /// </summary>
        /// <value>
        /// <c>true</c> if the session is active; otherwise <c>false</c>.
        /// </value>
        public bool IsSessionActive
        {
            // A locked session still counts as active. Only NoSession reports false.
            get { return this.stateMachine.State == SessionControllerState.OpenSession || this.stateMachine.State == SessionControllerState.LockedSession; }
        }

        /// <summary>
        /// Gets a value indicating whether the session is currently locked.
        /// </summary>
        /// <value>
        /// <c>true</c> if the session is locked; otherwise <c>false</c>.
        /// </value>
        public bool IsSessionLocked
        {
            get { return this.stateMachine.State == SessionControllerState.LockedSession; }
        }

        /// <summary>
        /// This methods return true every time and should be used only in case the client never use the security.
        /// </summary>
        /// <param name="permission">The permission to check.</param>
        /// <returns>Always True.</returns>
        public bool CurrentUserHasPermission(string permission)
        {
            // No permission is ever denied, whatever the argument, including null.
            return true;
        }

        /// <summary>
        /// Notifies the session controller that the user actively did something.
        /// </summary>
        public void NotifyUserActivity()
        {
            // Zeroes the inactivity count, so the one-day limit runs from the last activity.
            this.timeoutTimer.Reset();
        }

        /// <summary>
        /// Does nothing, as this controller performs no authentication.
        /// </summary>
        public void SendAuthenticationSuccessfulEvent()
        {
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by current instance of the <see cref="DummySessionController"/> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!this.disposed)
            {
                if (disposing)
                {
                    // The timer is owned and disposed here. Afterwards the handler is unhooked so
                    // the timer no longer references this controller.
                    this.timeoutTimer.Dispose();
                    this.timeoutTimer.Timeout -= this.OnTimeout;
                    this.CurrentSession = null;
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="DummySessionController"/> class.
        /// </summary>
        ~DummySessionController()
        {
            // The finalizer path touches no managed objects, because the timer may already have
            // been finalized.
            this.Dispose(false);
        }

        #endregion IDisposable Members

        #region Session State Machine Configuration / Methods

        private void LogState()
        {
            // Called as an entry action, so State already holds the state being entered.
            RalsatraMessage message = new RalsatraMessage(Resources.LogMessages.MessageKeys.SessionController_ChangedToStateLogMessage, this.stateMachine.State);
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, message);
        }

        private void OnSessionEnded()
        {
            // NoSession is only entered from OpenSession, where the timer is running. Stop throws
            // if it is not.
            this.timeoutTimer.Stop();
            this.CurrentSession = null;
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionEnded));
        }

        private void OnSessionUnlocked()
        {
            // Restarted because locking stopped it. Start throws if the timer is already running.
            this.timeoutTimer.Start(TimeSpan.FromDays(1));
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionUnlocked));
        }

        private void OnSessionLocked()
        {
            // Stopped so the inactivity count does not run while locked. Entering OpenSession
            // starts it again.
            this.timeoutTimer.Stop();
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionLocked));
        }

        private void OnNewSessionStarted(UserInfo user, ApplicationMode mode)
        {
            // Replaces any previous session, including a locked one being superseded by a new
            // start.
            this.CurrentSession = new Session(user, mode);
            // The timer was stopped on lock or end, or never started, so Start does not throw
            // here.
            this.timeoutTimer.Start(TimeSpan.FromDays(1));
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionStarted));
        }

        private void ConfigureStateMachine()
        {
            this.stateMachine = new StateMachine<SessionControllerState, SessionControllerStateTrigger>(SessionControllerState.NoSession);
            // Entry actions run in registration order, so the state is logged before any event is
            // published.
            this.stateMachine
                .Configure(SessionControllerState.NoSession)
                .OnEntry(this.LogState)
                .OnEntry(this.OnSessionEnded)
                .Permit(SessionControllerStateTrigger.StartSession, SessionControllerState.OpenSession);

            this.stateMachine
                .Configure(SessionControllerState.OpenSession)
                .OnEntry(this.LogState)
                .OnEntryFrom(SessionControllerStateTrigger.StartSession, () => this.OnNewSessionStarted(this.startSessionTriggerParameter.UserInformation, this.startSessionTriggerParameter.Mode))
                .OnEntryFrom(SessionControllerStateTrigger.UnlockSession, this.OnSessionUnlocked)
                .Permit(SessionControllerStateTrigger.LockSession, SessionControllerState.LockedSession)
                .Permit(SessionControllerStateTrigger.EndSession, SessionControllerState.NoSession);

            // From LockedSession the only ways out are unlock and a fresh start. EndSession and
            // LockSession are not permitted here.
            this.stateMachine
                .Configure(SessionControllerState.LockedSession)
                .OnEntry(this.LogState)
                .OnEntry(this.OnSessionLocked)
                .Permit(SessionControllerStateTrigger.UnlockSession, SessionControllerState.OpenSession)
                .Permit(SessionControllerStateTrigger.StartSession, SessionControllerState.OpenSession);
        }

        internal enum SessionControllerState
        {
            NoSession,
            OpenSession,
            LockedSession
        }

        internal enum SessionControllerStateTrigger
        {
            StartSession,
            EndSession,
            LockSession,
            UnlockSession
        }

        /// <summary>
        /// Carries the StartNewSession arguments to the OpenSession entry action.
        /// </summary>
        private class StartSessionTriggerParameter
        {
            public UserInfo UserInformation { get; set; }

            public ApplicationMode Mode { get; set; }
        }
        #endregion
    }
}
