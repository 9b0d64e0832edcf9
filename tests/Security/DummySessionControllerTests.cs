/*
 * Tests of the dummy session controller, which accepts any credentials and signs in one fixed
 * user. Each test gets a fresh controller wired to an event aggregator, a log folder's logger and
 * a real timeout timer. The constructor subscribes to session state events and records each state
 * in order, so a test can compare the whole sequence of transitions. Dispose releases the
 * controller and then the log folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Events;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.ApplicationFramework.Security;
using Ralsatra.QiaAuth.Model;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Security
{
    public class DummySessionControllerTests : IDisposable
    {
        private readonly LogFolder folder = new LogFolder();
        private readonly ConcurrentEventAggregator aggregator = new ConcurrentEventAggregator();
        /// <summary>
        /// Filled by the subscription in the constructor, which runs on the publisher thread with a
        /// strong reference, so states arrive as each controller call publishes them.
        /// </summary>
        private readonly List<RalsatraSessionState> states = new List<RalsatraSessionState>();
        private readonly TimeoutTimer timer = new TimeoutTimer();
        private readonly DummySessionController controller;

        public DummySessionControllerTests()
        {
            this.aggregator.GetEvent<SessionStateChangedEvent>().Subscribe(argument => this.states.Add(argument.State), ThreadOption.PublisherThread, true, null);
            // Passes null as the third argument and hands in the test's own timer, so tests can
            // check whether it runs.
            this.controller = new DummySessionController(this.aggregator, this.folder.Logger, null, this.timer);
        }

        public void Dispose()
        {
            // Disposed in reverse order of creation: the controller goes before the log folder
            // whose logger it was given.
            this.controller.Dispose();
            this.folder.Dispose();
        }

        [Fact]
        public void AnyCredentialsStartASessionOfTheSingleUserThatLocksUnlocksAndEnds()
        {
            // Any user name and password succeed, and the result lists exactly two permissions.
            AuthenticationResult result = this.controller.StartNewSession(ApplicationMode.Normal, "anyone", new PasswordWrapper("anything"));

            Assert.Equal(AuthenticationStatus.Success, result.Status);
            Assert.Equal(new[] { SecurityAccessRestriction.SampleEntityAddEditDelete, SecurityAccessRestriction.AssayEntityAddEditDelete }, result.Permissions);
            string userName = this.controller.CurrentSession.CurrentUser.UserName;
            // The single user's name is the empty Guid in string form.
            Assert.Equal(Guid.Empty.ToString(), userName);
            // Any permission string is granted, even one the result did not list.
            Assert.True(this.controller.CurrentUserHasPermission("whatever"));
            Assert.True(this.timer.IsTimerRunning());
            // While a session is open, the rights check succeeds for other credentials too.
            Assert.Equal(AuthenticationStatus.Success, this.controller.HasMoreOrEqualRightsThanCurrentUser("other", new PasswordWrapper("x")).Status);

            this.controller.LockSession();
            Assert.True(this.controller.IsSessionLocked);
            Assert.Equal(AuthenticationStatus.Success, this.controller.UnlockSession(userName, new PasswordWrapper("anything")).Status);
            this.controller.EndSession();

            Assert.Null(this.controller.CurrentSession);
            Assert.False(this.controller.IsSessionActive);
            // Each transition publishes one state event, in the order of the calls.
            Assert.Equal(new[] { RalsatraSessionState.SessionStarted, RalsatraSessionState.SessionLocked, RalsatraSessionState.SessionUnlocked, RalsatraSessionState.SessionEnded }, this.states.ToArray());
        }

        [Fact]
        public void RefusedStateChangesThrowWithTheirTechnicalMessages()
        {
            // With no session, ending, checking rights and unlocking each throw
            // InvalidOperationException carrying their own resource message.
            Assert.Equal(TechnicalMessages.SessionController_CannotEndSessionException, Assert.Throws<InvalidOperationException>(() => this.controller.EndSession()).Message);
            Assert.Equal(TechnicalMessages.SessionController_CannotCheckRightsException, Assert.Throws<InvalidOperationException>(() => this.controller.HasMoreOrEqualRightsThanCurrentUser("a", new PasswordWrapper("b"))).Message);
            Assert.Equal(TechnicalMessages.SessionController_CannotUnlockSessionException, Assert.Throws<InvalidOperationException>(() => this.controller.UnlockSession("a", new PasswordWrapper("b"))).Message);

            // Once a service-user session is open, a normal StartNewSession throws.
            this.controller.StartNewServiceUserSession(ApplicationMode.Maintenance, "1234", "unused");
            Assert.Equal(TechnicalMessages.SessionController_CannotStartNewSessionException, Assert.Throws<InvalidOperationException>(() => this.controller.StartNewSession(ApplicationMode.Normal, "a", new PasswordWrapper("b"))).Message);

            // After locking, the rights check throws, but a new normal sign-in now succeeds.
            this.controller.LockSession();
            Assert.Equal(TechnicalMessages.SessionController_CannotCheckRightsException, Assert.Throws<InvalidOperationException>(() => this.controller.HasMoreOrEqualRightsThanCurrentUser("a", new PasswordWrapper("b"))).Message);
            Assert.Equal(AuthenticationStatus.Success, this.controller.StartNewSession(ApplicationMode.Normal, "a", new PasswordWrapper("b")).Status);
        }

        [Fact]
        public void DisposingTheControllerDisposesTheTimerAndClearsTheSession()
        {
            this.controller.StartNewSession(ApplicationMode.Normal, "anyone", new PasswordWrapper("anything"));

            // Dispose alone clears the session and stops the timer; the test class disposes the
            // controller a second time afterwards.
            this.controller.Dispose();

            Assert.Null(this.controller.CurrentSession);
            Assert.False(this.timer.IsTimerRunning());
        }
    }
}
