using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using static Ralsatra.ApplicationFramework.Foundation.Resources.LogMessages;
using Ralsatra.ApplicationFramework.Foundation.Services;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.ApplicationFramework.Internationalization;
using Ralsatra.QiaAuth.Model;
using Ralsatra.GalteLin.Services;
using Stateless;

namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    /// <summary> Session Controller Implementation </summary>
    public class SessionController : ServiceBase, ISessionController, IDisposable
    {
        /// <summary>
        /// These are the states of the sessioncontroller statemachine
        /// When a new state is added, also add a line in the "ConfigureStateMachine" method
        /// </summary>
        internal enum SessionControllerState
        {
            /// <summary> When there is no session just after app starts, or after a session is cancelled </summary>
            NoSession,
            /// <summary> When a user logged in </summary>
            OpenSession,
            /// <summary> When a user's session gets locked out </summary>
            LockedSession
        }

        /// <summary> 
        /// These are the triggers of the sessioncontroller statemachine
        /// When a new trigger is added, also add a line in the "ConfigureStateMachine" method
        /// </summary>
        internal enum SessionControllerStateTrigger
        {
            /// <summary> To login </summary> 
            StartSession,
            /// <summary> To log out </summary> 
            EndSession,
            /// <summary> To lock session </summary> 
            LockSession,
            /// <summary> To unlock session </summary> 
            UnlockSession
        }

        /// <summary>
        /// Holds the parameter given to the trigger before firing the trigger
        /// </summary>
        private class StartSessionTriggerParameter
        {
            /// <summary>
            /// Setter and getter of user
            /// </summary>
            public UserInfo User { get; set; }

            /// <summary>
            /// Setter and getter of mode
            /// </summary>
            public ApplicationMode Mode { get; set; }

            /// <summary>
            /// Setter and getter of the servicce user pin
            /// </summary>
            public string ServiceUserPin { get; set; }
        }

        #region Constants and fields
        /// <summary> Used for checking a user's activity to decide about lockout </summary>
        private readonly ITimeoutTimer timeoutTimer;

        /// <summary> Authentication service for general user login </summary>
        private readonly IAuthenticationService authenticationService;

        /// <summary> Authentication service for service user login </summary>
        private readonly IServiceUserAuthenticationService serviceUserAuthenticationService;

        /// <summary> Used to retrieve security configuration from shared property manager </summary>
        private readonly ISecurityConfiguration securityConfiguration;

        /// <summary> Used to retrieve a user's permissions </summary>
        private readonly IPermissionProvider permissionProvider;
        
        /// <summary> Used to retrieve the roles of specific users for assigning right permissions </summary>
        private readonly IUserManagementService userManagementService;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionController"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        /// <param name="logger">Logger instance.</param>
        /// <param name="timeoutTimer">The timeout timer.</param>
        /// <param name="authenticationService">The authentication service.</param>
        /// <param name="serviceUserAuthenticationService">The service user authentication service.</param>
        /// <param name="securityConfiguration">The security configuration.</param>
        /// <param name="permissionProvider">The permission provider.</param>
        /// <param name="userManagementService">The user management service.</param>
        public SessionController(IEventAggregator eventAggregator, 
			                     IRalsatraLoggerFacade logger, 
                                 ITimeoutTimer timeoutTimer, 
                                 IAuthenticationService authenticationService,
                                 IServiceUserAuthenticationService serviceUserAuthenticationService,
			                     ISecurityConfiguration securityConfiguration,
                                 IPermissionProvider permissionProvider,
                                 IUserManagementService userManagementService) :
			base(eventAggregator, logger)
        {
            this.timeoutTimer = timeoutTimer;
            this.authenticationService = authenticationService;
            this.serviceUserAuthenticationService = serviceUserAuthenticationService;
            this.securityConfiguration = securityConfiguration;
            this.permissionProvider = permissionProvider;
            this.userManagementService = userManagementService;
            this.CurrentUserPermissions = new List<string>();
            this.timeoutTimer.Timeout += this.OnTimeout;
            ConfigureStateMachine();
        }
        #endregion

        #region ISessionController Members
        /// <summary> Gets or sets my current session. It is accessible publicly but only private setter is allowed</summary>
        public Session CurrentSession { get; private set; }

        /// <summary>
        /// Start a session for the user with the given <paramref name="applicationMode"/> and triggers session started event.
        /// </summary>
        /// <param name="applicationMode">The application mode.</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns> Returns the result of the authentication.</returns>
        public AuthenticationResult StartNewSession(ApplicationMode applicationMode, string userName, PasswordWrapper password)
        {
            // Credentials are checked before the state machine is touched, so a failed login
            // leaves the current state and session unchanged and only the result reports the
            // failure.
            var result = authenticationService.CheckCredentials(password.Password, userName);
            if (result.Status == AuthenticationStatus.Success)
            {
                // The entry action for OpenSession takes no parameters, so the user, mode and PIN
                // are stored in this field first and read back by OnNewSessionStarted while the
                // trigger fires.
                startSessionTriggerParameter = new StartSessionTriggerParameter { User = result.UserInformation, Mode = applicationMode };
                // Allowed from NoSession and LockedSession. A login while locked replaces the
                // locked session with a new one. Stateless throws if the trigger is not permitted
                // in the current state.
                this.stateMachine.Fire(SessionControllerStateTrigger.StartSession);
            }

            return result;
        }

        /// <summary>
        /// Start a session for service user
        /// </summary>
        /// <param name="applicationMode">The application mode.</param>
        /// <param name="pin">The pin.</param>
        /// <param name="fileName">The file name A/Service/9 </param>
        /// <returns> Returns the result of the authentication.</returns>
        public AuthenticationResult StartNewServiceUserSession(ApplicationMode applicationMode, string pin, string fileName)
        {
            // A service user logs in with a PIN checked against the given file instead of a name
            // and password.
            var result = this.serviceUserAuthenticationService.CheckCredentials(pin, fileName);
            if (result.Status == AuthenticationStatus.Success)
            {
                // Only the hashed form of the PIN is kept. UnlockSession later passes it back to
                // the service user authentication service to verify the entered value.
                startSessionTriggerParameter = new StartSessionTriggerParameter { User = result.UserInformation, Mode = applicationMode, ServiceUserPin = serviceUserAuthenticationService.GetHashedPin(pin) };
                this.stateMachine.Fire(SessionControllerStateTrigger.StartSession);
            }

            return result;
        }

        /// <summary>
        ///  End the current session and trigger the session ended event.
        /// </summary>
        public void EndSession()
        {
            // Ignored in NoSession, so ending twice does nothing. From OpenSession or
            // LockedSession it runs OnSessionEnded, which stops the timer, clears the session and
            // publishes SessionEnded.
            this.stateMachine.Fire(SessionControllerStateTrigger.EndSession);
        }
        
        /// <summary>
        ///  Unlocks the session.
        /// </summary>
        public AuthenticationResult UnlockSession(string userName, PasswordWrapper password)
        {
            // UnlockSession is permitted only from LockedSession, so CurrentSession is set
            // whenever this branch runs.
            if (this.stateMachine.CanFire(SessionControllerStateTrigger.UnlockSession))
            {
                AuthenticationResult result;
                // For a service user, the value entered in the password field is treated as the
                // PIN and checked against the stored hash; the user name argument is not used in
                // either branch.
                if (CurrentSession.CurrentUser.IsServiceUser)
                {
                    result = serviceUserAuthenticationService.UnlockServiceUserSession(password.Password, CurrentSession.ServiceUserPin);
                }
                else
                {
                    // For a normal user the name always comes from the locked session, so another
                    // user cannot unlock it with their own credentials.
                    result = authenticationService.CheckCredentials(password.Password, CurrentSession.CurrentUser.UserName);
                }

                if (result.Status == AuthenticationStatus.Success)
                {
                    // Firing only on success keeps the session locked after a wrong password. The
                    // caller sees the failure in the returned result.
                    this.stateMachine.Fire(SessionControllerStateTrigger.UnlockSession);
                }

                return result;
            }
            // Thrown when no session is locked, including when a session is open or when there is
            // no session at all.
            throw new InvalidOperationException(TechnicalMessages.SessionController_CannotUnlockSessionException);
        }

        /// <summary>
        /// Locks the session.
        /// </summary>
        public void LockSession()
        {
            // Permitted only from OpenSession. Stateless throws when there is no session or the
            // session is already locked.
            this.stateMachine.Fire(SessionControllerStateTrigger.LockSession);
        }
        #endregion

        #region Method(s) that handle events

        /// <summary> Locks the session. </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The event args.</param>
        private void OnTimeout(object sender, EventArgs eventArgs)
        {
            // Raised by the timer after AutoLockTimeSpan without user activity. The timer is
            // started only on session start and unlock, and stopped on lock and end.
            this.stateMachine.Fire(SessionControllerStateTrigger.LockSession);
        }
        #endregion

        #region Methods that are used for checks 
        /// <summary> checks if the session is in a state where a user can do something </summary>
        public bool IsSessionActive
        {
            // A locked session still counts as active because the user and their permissions are
            // kept until the session ends.
            get { return this.stateMachine.State == SessionControllerState.OpenSession || this.stateMachine.State == SessionControllerState.LockedSession; }
        }

        /// <summary> Checks whether session is locked </summary>
        public bool IsSessionLocked
        {
            get { return this.stateMachine.State == SessionControllerState.LockedSession; }
        }

        /// <summary>
        /// Checks whether user has the permission for the tile
        /// </summary>
        public bool CurrentUserHasPermission(string permission)
        {
            // If we have a session returns true or false whether he has permission for tile or not
            if (CurrentSession != null && this.CurrentUserPermissions.Contains(permission))
            {
                // Permissions are looked up from the roles when the session starts. They are not
                // refreshed until the next login.
                return true;
            }
            // If we don't have a session return false by default (user doesn't have permission)
            return false;
        }

        #endregion
        /// <summary>
        /// Called on user input to push back the automatic lock. The timer's Reset is called even
        /// when the timer is not running.
        /// </summary>
        public void NotifyUserActivity()
        {
            this.timeoutTimer.Reset();
        }

        public void SendAuthenticationSuccessfulEvent()
        {
            // Publishes on the same aggregator as the session state events, but this event is
            // separate from SessionStateChangedEvent.
            this.EventAggregator.GetEvent<AuthenticationSuccessfulEvent>().Publish(EmptyEventArgument.Empty);
        }
        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) stops the timer, detaches OnTimeout and clears the session.
            // SuppressFinalize stops the finalizer from running again later.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!this.disposed)
            {
                // The timer and session are managed objects, so they are only touched when Dispose
                // is called explicitly and not from the finalizer.
                if (disposing)
                {
                    // Dispose of managed resources
                    this.timeoutTimer.Dispose();
                    this.timeoutTimer.Timeout -= this.OnTimeout;

                    // Finally set the current session to null
                    this.CurrentSession = null;
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Finalizer for this class
        /// </summary>
        ~SessionController()
        {
            // Only sets the disposed flag, because other managed objects may already be finalized.
            this.Dispose(false);
        }

        #endregion
        #region Methods to configure the statemachine
        /// <summary>
        /// Configures the state machine to the state it should start in.
        /// Define a new line for each new State and State change.
        /// Note that OnEntryFrom cannot handle triggers with any parameters
        /// </summary>
        private void ConfigureStateMachine()
        {
            // Stateless does not run entry actions for the initial state, so no SessionEnded event
            // is published at construction.
            this.stateMachine = new StateMachine<SessionControllerState, SessionControllerStateTrigger>(SessionControllerState.NoSession);
            // Define behaviour configuration of the state NoSession
            this.stateMachine.Configure(SessionControllerState.NoSession)
                .OnEntry(this.LogState)
                .OnEntry(this.OnSessionEnded)
                .Ignore(SessionControllerStateTrigger.EndSession)
                .Permit(SessionControllerStateTrigger.StartSession, SessionControllerState.OpenSession);

            // Define behaviour configuration of the state OpenSession
            this.stateMachine.Configure(SessionControllerState.OpenSession)
                .OnEntry(this.LogState)
                .OnEntryFrom(SessionControllerStateTrigger.StartSession, () => this.OnNewSessionStarted(this.startSessionTriggerParameter.User, this.startSessionTriggerParameter.Mode, this.startSessionTriggerParameter.ServiceUserPin))
                .OnEntryFrom(SessionControllerStateTrigger.UnlockSession, this.OnSessionUnlocked)
                .Permit(SessionControllerStateTrigger.LockSession, SessionControllerState.LockedSession)
                .Permit(SessionControllerStateTrigger.EndSession, SessionControllerState.NoSession);


            // Define behaviour configuration of the state LockedSession
            this.stateMachine.Configure(SessionControllerState.LockedSession)
                .OnEntry(this.LogState)
                .OnEntry(this.OnSessionLocked)
                .Permit(SessionControllerStateTrigger.UnlockSession, SessionControllerState.OpenSession)
                .Permit(SessionControllerStateTrigger.StartSession, SessionControllerState.OpenSession)
                .Permit(SessionControllerStateTrigger.EndSession, SessionControllerState.NoSession);
        }
        #endregion


        #region Methods to control the state and onEntry actions.

        /// <summary> Logs the current statemachinestate. </summary>
        private void LogState()
        {
            // The state passed here is already the target state, because entry actions run after
            // the transition.
            var msg = new RalsatraMessage(MessageKeys.SessionController_ChangedToStateLogMessage, this.stateMachine.State);
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, msg);
        }

        /// <summary>
        /// What should happen when we enter the NoSession state. Include all actions to that need to happen whene a session ends.
        /// </summary>
        private void OnSessionEnded()
        {
            // Change Timeout timer
            if (this.timeoutTimer.IsTimerRunning())
            {
                // Stop is called only when the timer is running, since a session can end from
                // LockedSession, where the timer has already been stopped.
                this.timeoutTimer.Stop();
            }

            // End session
            this.CurrentSession = null;

            // Send out event
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionEnded));
        }

        /// <summary>
        /// What should happen when we enter the OpenSession state after a session has been unlocked. Include all actions to that need to happen whene a session has been unlocked
        /// </summary>
        private void OnSessionUnlocked()
        {
            // Reset and start Timeout timer
            this.timeoutTimer.Start(securityConfiguration.AutoLockTimeSpan);

            // Send out event
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionUnlocked));
        }

        /// <summary>
        /// What should happen when the session got locked. Include all actions to that need to happen when the session got locked
        /// </summary>
        private void OnSessionLocked()
        {
            // Change Timeout timer
            this.timeoutTimer.Stop();

            // Send out event
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionLocked));
        }

        /// <summary>
        /// What should happen when we enter the OpenSession state after a session has been started. Include all actions to that need to happen whene a session begins
        /// This method is getting called when a session has been started.
        /// </summary>
        private void OnNewSessionStarted(UserInfo user, ApplicationMode mode, string pin)
        {
            // The session is created before the timer starts and before permissions are loaded,
            // because the permission lookup for a normal user reads the user name from
            // CurrentSession.
            this.CurrentSession = new Session(user, mode);
            // Reset and start Timeout timer
            this.timeoutTimer.Start(securityConfiguration.AutoLockTimeSpan);

            if (user.IsServiceUser)
            {
                // The PIN is set only for service users, which is what UnlockSession needs for
                // them. For a normal user it stays unset.
                this.CurrentSession.ServiceUserPin = pin;
                // A service user has no roles from user management and gets the permissions of the
                // single fixed service user key.
                IList<string> roleList = new List<string> { Messages.ServiceUserKey };
                // Copied into a new list so the stored permissions do not change when the
                // provider's collection changes. The previous user's permissions are replaced
                // here.
                this.CurrentUserPermissions = new List<string>(this.permissionProvider.GetPermissions(roleList));
            }
            else
            {
                // Roles are fetched by user name and then turned into permissions.
                this.CurrentUserPermissions = new List<string>(this.permissionProvider.GetPermissions(this.userManagementService.GetRoles(this.CurrentSession.CurrentUser.UserName)));
            }
            // Send out event
            this.EventAggregator.GetEvent<SessionStateChangedEvent>().Publish(new SessionStateChangedEventArgument(RalsatraSessionState.SessionStarted));
        }
        #endregion
        #region Private Members
        /// <summary> The state machine of the session controller </summary>
        private StateMachine<SessionControllerState, SessionControllerStateTrigger> stateMachine;

        /// <summary> Holds the parameter given to the trigger before firing the trigger </summary>
        private StartSessionTriggerParameter startSessionTriggerParameter;

        /// <summary> The permissions currently assigned to the user </summary>
        private List<string> CurrentUserPermissions;

        /// <summary> A flag indicating whether dispose has been called </summary>
        private bool disposed;
        #endregion
    }
}
