/*
 * Tests of the real session controller and of its timeout timer. Each test builds a controller
 * from an in-memory user table with one Operator and one Admin account. It adds a HostSecurity
 * that maps roles to permissions and sets a one-minute auto-lock, and a PIN file holding the
 * hashed test PIN. The timer is either the real TimeoutTimer or FakeTimeoutTimer, which fires on
 * demand. Published session states and Service-category log entries are recorded, so a test can
 * check the exact transitions and messages. The constructor creates the temporary PIN file, and
 * Dispose deletes it after disposing the controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Composite.Presentation.Events;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport;
using Ralsatra.ApplicationFramework.Foundation.Utility;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.GalteLin.Services;
using Ralsatra.QiaAuth.Model;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Security
{
    /// <summary>
    /// The caller's own settings and role-to-permission table, as a host hands them in.
    /// </summary>
    internal sealed class HostSecurity : ISecurityConfiguration, IPermissionProvider
    {
        /// <summary>
        /// Maps each role name to the permissions it grants; the service user's key grants only
        /// ServiceInstrument, so a service user lacks RunAssay.
        /// </summary>
        private readonly Dictionary<string, string[]> permissionsByRole = new Dictionary<string, string[]>
        {
            { "Operator", new[] { "RunAssay" } },
            { "Admin", new[] { "RunAssay", "ConfigureInstrument" } },
            { Messages.ServiceUserKey, new[] { "ServiceInstrument" } },
        };

        /// <summary>
        /// One minute without activity before the controller locks; the real-timer test waits up to
        /// 75 seconds for it.
        /// </summary>
        public TimeSpan AutoLockTimeSpan
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        public IEnumerable<string> GetPermissions(IEnumerable<string> roles)
        {
            // Joins the permissions of all given roles and drops duplicates. For example, Operator
            // and Admin together give RunAssay once and ConfigureInstrument. A role missing from
            // the table makes the dictionary indexer throw KeyNotFoundException.
            return roles.SelectMany(role => this.permissionsByRole[role]).Distinct();
        }
    }

    /// <summary>
    /// Test double of the timeout timer: the test raises Timeout itself.
    /// </summary>
    internal sealed class FakeTimeoutTimer : ITimeoutTimer
    {
        /// <summary>
        /// The controller subscribes here; RaiseTimeout invokes the handlers directly on the test
        /// thread.
        /// </summary>
        public event EventHandler<EventArgs> Timeout;

        public bool Running { get; private set; }

        public int ResetCount { get; private set; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Ignores the limit and only records that it is running; unlike TimeoutTimer, it does not
        /// throw on a second Start or on Stop before Start.
        /// </summary>
        public void Start(TimeSpan timeoutLimit)
        {
            this.Running = true;
        }

        public void Stop()
        {
            this.Running = false;
        }

        public void Reset()
        {
            // Counts calls, so a test can check that user activity reached the timer.
            this.ResetCount++;
        }

        public bool IsTimerRunning()
        {
            return this.Running;
        }

        public void RaiseTimeout()
        {
            this.Timeout(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only records disposal, so a test can check that the controller disposes the timer it was
        /// given.
        /// </summary>
        public void Dispose()
        {
            this.Disposed = true;
        }
    }

    public class SessionControllerTests : IDisposable
    {
        /// <summary>
        /// The plain PIN; the PIN file holds only its hash from EncryptionHelper.GetHashedString.
        /// </summary>
        private const string Pin = "4711";

        private readonly LogFolder folder = new LogFolder();
        private readonly RecordingSink sink = new RecordingSink();
        private readonly ConcurrentEventAggregator aggregator = new ConcurrentEventAggregator();
        private readonly List<RalsatraSessionState> states = new List<RalsatraSessionState>();
        private readonly TimeoutTimer timer = new TimeoutTimer();
        /// <summary>
        /// Path.GetTempFileName creates an empty file on disk; the constructor overwrites it with
        /// the hash, and Dispose deletes it.
        /// </summary>
        private readonly string pinFile = Path.GetTempFileName();
        private readonly SessionController controller;

        public SessionControllerTests()
        {
            // Only Verbose entries of the Service category reach the sink; the sign-in test finds
            // the controller's state-change entry there.
            this.folder.Logger.RegisterLogSink(this.sink, new List<RalsatraLogLevel> { RalsatraLogLevel.Verbose }, new List<RalsatraLogCategory> { RalsatraLogCategory.Service });
            this.aggregator.GetEvent<SessionStateChangedEvent>().Subscribe(this.OnStateChanged, ThreadOption.PublisherThread, true, null);
            // Written before the controller is created, and it holds the hash, not the PIN.
            File.WriteAllText(this.pinFile, EncryptionHelper.GetHashedString(Pin));
            this.controller = this.CreateController(this.timer);
        }

        public void Dispose()
        {
            this.controller.Dispose();
            File.Delete(this.pinFile);
            this.folder.Dispose();
        }

        private SessionController CreateController(ITimeoutTimer timeoutTimer)
        {
            // The user table and the HostSecurity instance are each passed twice, filling two of
            // the controller's parameters.
            var users = new UserTable(new UserAccount("alice", "secret", "Operator"), new UserAccount("bob", "hunter2", "Admin"));
            var security = new HostSecurity();
            return new SessionController(this.aggregator, this.folder.Logger, timeoutTimer, users, new ServiceUserPinFile(), security, security, users);
        }

        private void OnStateChanged(SessionStateChangedEventArgument argument)
        {
            // Guards the list against events published on another thread, such as a lock raised by
            // the real timer.
            lock (this.states)
            {
                this.states.Add(argument.State);
            }
        }

        private AuthenticationResult SignIn(string userName, string password)
        {
            // Signs in in Normal mode; a failed sign-in returns a status instead of throwing, so
            // callers check Status.
            return this.controller.StartNewSession(ApplicationMode.Normal, userName, new PasswordWrapper(password));
        }

        [Fact]
        public void SigningInOpensASessionWithThePermissionsOfTheUsersRoles()
        {
            // Maintenance mode is kept in the session; the Operator role grants RunAssay but not
            // ConfigureInstrument.
            AuthenticationResult result = this.controller.StartNewSession(ApplicationMode.Maintenance, "alice", new PasswordWrapper("secret"));

            Assert.Equal(AuthenticationStatus.Success, result.Status);
            Assert.Equal("alice", this.controller.CurrentSession.CurrentUser.UserName);
            Assert.Equal(ApplicationMode.Maintenance, this.controller.CurrentSession.Mode);
            Assert.True(this.controller.IsSessionActive);
            Assert.False(this.controller.IsSessionLocked);
            Assert.True(this.timer.IsTimerRunning());
            Assert.True(this.controller.CurrentUserHasPermission("RunAssay"));
            Assert.False(this.controller.CurrentUserHasPermission("ConfigureInstrument"));
            Assert.Equal(new[] { RalsatraSessionState.SessionStarted }, this.states.ToArray());
            Assert.Contains(this.sink.Entries, e => e.Message == "Session Controller >> Changed to State [OpenSession:<{1}>].");
        }

        [Fact]
        public void WrongCredentialsOpenNoSession()
        {
            // A wrong password, an empty user name and the other account's password each fail with
            // InvalidCredentials.
            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.SignIn("alice", "wrong").Status);
            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.SignIn(string.Empty, "secret").Status);
            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.SignIn("bob", "secret").Status);

            Assert.Null(this.controller.CurrentSession);
            Assert.False(this.controller.IsSessionActive);
            Assert.False(this.controller.CurrentUserHasPermission("RunAssay"));
            // Failed sign-ins publish no state.
            Assert.Empty(this.states);
        }

        [Fact]
        public void ALockedSessionIsUnlockedOnlyByItsOwnUsersPassword()
        {
            this.SignIn("alice", "secret");

            // Locking keeps the session active but stops the timer.
            this.controller.LockSession();
            Assert.True(this.controller.IsSessionLocked);
            Assert.True(this.controller.IsSessionActive);
            Assert.False(this.timer.IsTimerRunning());

            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.controller.UnlockSession("alice", new PasswordWrapper("wrong")).Status);
            // Only the locked session's own user with the right password unlocks; valid
            // credentials of the other account fail and leave it locked.
            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.controller.UnlockSession("bob", new PasswordWrapper("hunter2")).Status);
            Assert.True(this.controller.IsSessionLocked);

            Assert.Equal(AuthenticationStatus.Success, this.controller.UnlockSession("alice", new PasswordWrapper("secret")).Status);
            Assert.False(this.controller.IsSessionLocked);
            // Unlocking starts the timer again.
            Assert.True(this.timer.IsTimerRunning());
            Assert.Equal(new[] { RalsatraSessionState.SessionStarted, RalsatraSessionState.SessionLocked, RalsatraSessionState.SessionUnlocked }, this.states.ToArray());
        }

        [Fact]
        public void RefusedStateChangesThrow()
        {
            // Without a session, unlocking throws with its resource message, and locking throws
            // too.
            var unlock = Assert.Throws<InvalidOperationException>(() => this.controller.UnlockSession("alice", new PasswordWrapper("secret")));
            Assert.Equal(TechnicalMessages.SessionController_CannotUnlockSessionException, unlock.Message);
            Assert.Throws<InvalidOperationException>(() => this.controller.LockSession());

            this.SignIn("alice", "secret");
            // With an open session, unlocking and a second sign-in throw; once locked, a second
            // lock throws.
            Assert.Throws<InvalidOperationException>(() => this.controller.UnlockSession("alice", new PasswordWrapper("secret")));
            Assert.Throws<InvalidOperationException>(() => this.SignIn("bob", "hunter2"));
            this.controller.LockSession();
            Assert.Throws<InvalidOperationException>(() => this.controller.LockSession());

            // None of the refused calls changed the session or published a state.
            Assert.Equal("alice", this.controller.CurrentSession.CurrentUser.UserName);
            Assert.Equal(new[] { RalsatraSessionState.SessionStarted, RalsatraSessionState.SessionLocked }, this.states.ToArray());
        }

        [Fact]
        public void SigningInWhileLockedReplacesTheLockedSession()
        {
            this.SignIn("alice", "secret");
            this.controller.LockSession();

            // A locked session accepts a new sign-in, unlike an open one; the new user's
            // permissions apply and the timer runs again.
            Assert.Equal(AuthenticationStatus.Success, this.SignIn("bob", "hunter2").Status);

            Assert.Equal("bob", this.controller.CurrentSession.CurrentUser.UserName);
            Assert.True(this.controller.CurrentUserHasPermission("ConfigureInstrument"));
            Assert.True(this.timer.IsTimerRunning());
            Assert.Equal(RalsatraSessionState.SessionStarted, this.states.Last());
        }

        [Fact]
        public void EndingASessionFromOpenOrLockedClearsItAndEndingNoneDoesNothing()
        {
            // Ending when there is no session does nothing and publishes nothing, whereas the
            // dummy controller throws here.
            this.controller.EndSession();
            Assert.Empty(this.states);

            this.SignIn("alice", "secret");
            this.controller.EndSession();
            Assert.Null(this.controller.CurrentSession);
            Assert.False(this.controller.IsSessionActive);
            Assert.False(this.controller.CurrentUserHasPermission("RunAssay"));
            Assert.False(this.timer.IsTimerRunning());

            this.SignIn("alice", "secret");
            this.controller.LockSession();
            this.controller.EndSession();
            Assert.Null(this.controller.CurrentSession);

            // Ending from an open and from a locked session each publish SessionEnded once.
            Assert.Equal(new[] { RalsatraSessionState.SessionStarted, RalsatraSessionState.SessionEnded, RalsatraSessionState.SessionStarted, RalsatraSessionState.SessionLocked, RalsatraSessionState.SessionEnded }, this.states.ToArray());
        }

        [Fact]
        public void AServiceUserSignsInAndUnlocksWithThePin()
        {
            // A wrong PIN fails with InvalidCredentials and opens no session.
            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.controller.StartNewServiceUserSession(ApplicationMode.Maintenance, "0000", this.pinFile).Status);
            Assert.Null(this.controller.CurrentSession);

            AuthenticationResult result = this.controller.StartNewServiceUserSession(ApplicationMode.Maintenance, Pin, this.pinFile);

            Assert.Equal(AuthenticationStatus.Success, result.Status);
            Assert.True(this.controller.CurrentSession.CurrentUser.IsServiceUser);
            // The session keeps the PIN hash, not the PIN itself.
            Assert.Equal(EncryptionHelper.GetHashedString(Pin), this.controller.CurrentSession.ServiceUserPin);
            // The permissions come from the service user's key in HostSecurity.
            Assert.True(this.controller.CurrentUserHasPermission("ServiceInstrument"));
            Assert.False(this.controller.CurrentUserHasPermission("RunAssay"));

            this.controller.LockSession();
            // A service session unlocks by PIN with a null user name. The wrong PIN leaves it
            // locked, which is why the next unlock still succeeds instead of throwing.
            Assert.Equal(AuthenticationStatus.InvalidCredentials, this.controller.UnlockSession(null, new PasswordWrapper("0000")).Status);
            Assert.Equal(AuthenticationStatus.Success, this.controller.UnlockSession(null, new PasswordWrapper(Pin)).Status);
            Assert.False(this.controller.IsSessionLocked);
        }

        [Fact]
        public void TheTimeoutLocksTheSessionAndUserActivityResetsTheCount()
        {
            // The fake timer lets the test fire the timeout at once instead of waiting a minute.
            var fakeTimer = new FakeTimeoutTimer();
            using (SessionController withFakeTimer = this.CreateController(fakeTimer))
            {
                withFakeTimer.StartNewSession(ApplicationMode.Normal, "alice", new PasswordWrapper("secret"));
                // One activity notification calls Reset on the timer once.
                withFakeTimer.NotifyUserActivity();
                Assert.Equal(1, fakeTimer.ResetCount);

                // The timeout locks the session, stops the timer and publishes SessionLocked.
                fakeTimer.RaiseTimeout();

                Assert.True(withFakeTimer.IsSessionLocked);
                Assert.False(fakeTimer.Running);
                Assert.Equal(RalsatraSessionState.SessionLocked, this.states.Last());
            }

            // Leaving the using block disposed the controller, which disposed the timer it was
            // given.
            Assert.True(fakeTimer.Disposed);
        }

        [Fact]
        public void WithoutActivityTheRealTimerLocksTheSessionAfterOneMinute()
        {
            var locked = new ManualResetEventSlim();
            // The handler sets the event only for SessionLocked, so the SessionStarted from
            // signing in is ignored.
            this.aggregator.GetEvent<SessionStateChangedEvent>().Subscribe(state => { if (state.State == RalsatraSessionState.SessionLocked) locked.Set(); }, ThreadOption.PublisherThread, true, null);
            this.SignIn("alice", "secret");

            // 75 seconds leaves 15 seconds of slack over the one-minute AutoLockTimeSpan, so this
            // test runs for about a minute.
            Assert.True(locked.Wait(TimeSpan.FromSeconds(75)));
            Assert.True(this.controller.IsSessionLocked);
            Assert.False(this.timer.IsTimerRunning());
        }

        [Fact]
        public void TheAuthenticationSuccessfulEventIsPublished()
        {
            int received = 0;
            // Counts the event only when it carries EmptyEventArgument.Empty.
            this.aggregator.GetEvent<AuthenticationSuccessfulEvent>().Subscribe(argument => { if (argument == EmptyEventArgument.Empty) received++; }, ThreadOption.PublisherThread, true, null);

            // Publishes on this thread, so received is already 1 when the call returns.
            this.controller.SendAuthenticationSuccessfulEvent();

            Assert.Equal(1, received);
        }

        [Fact]
        public void DisposingTheControllerDisposesTheTimerAndClearsTheSession()
        {
            this.SignIn("alice", "secret");

            // Dispose alone clears the session and stops the real timer; the class Dispose calls
            // it again later.
            this.controller.Dispose();

            Assert.Null(this.controller.CurrentSession);
            Assert.False(this.timer.IsTimerRunning());
        }
    }

    public class TimeoutTimerTests
    {
        [Fact]
        public void TheTimerMustBeStartedOnceBeforeItIsStopped()
        {
            using (var timer = new TimeoutTimer())
            {
                // Stop before Start throws, and so does a second Start while running, each with
                // its own resource message.
                var notStarted = Assert.Throws<InvalidOperationException>(() => timer.Stop());
                Assert.Equal(TechnicalMessages.TimeoutTimer_TimerNotStartedException, notStarted.Message);

                timer.Start(TimeSpan.FromMinutes(5));
                Assert.True(timer.IsTimerRunning());
                var started = Assert.Throws<InvalidOperationException>(() => timer.Start(TimeSpan.FromMinutes(5)));
                Assert.Equal(TechnicalMessages.TimeoutTimer_TimerAlreadyStartedException, started.Message);

                // After Stop the timer reports not running; the using block then disposes it.
                timer.Stop();
                Assert.False(timer.IsTimerRunning());
            }
        }
    }
}
