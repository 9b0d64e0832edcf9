/*
 * Tests the thread-safe event aggregator and events built on EventAggregatorEventBase. The tests
 * cover filtering, unsubscribing by delegate or by token, one event instance per type across
 * threads, and weak versus strong subscriber references. They also cover the logging and
 * dispatching expected once a test service locator serves a logger or a dispatcher. Each test
 * class instance has its own ConcurrentEventAggregator, and Dispose uninstalls any locator a test
 * installed. Subscribers record each payload in a list so deliveries can be compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Practices.Composite.Presentation.Events;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Events
{
    /// <summary>
    /// Event with an int payload, used by every test.
    /// </summary>
    public class SampleEvent : EventAggregatorEventBase<int>
    {
    }

    public class EventAggregatorTests : IDisposable
    {
        private readonly ConcurrentEventAggregator aggregator = new ConcurrentEventAggregator();

        public void Dispose()
        {
            TestServiceLocator.Uninstall();
        }

        [Fact]
        public void SubscribersReceiveWhatTheirFiltersAcceptUntilTheyUnsubscribe()
        {
            var all = new Subscriber();
            var even = new Subscriber();
            var byToken = new Subscriber();
            SampleEvent sampleEvent = this.aggregator.GetEvent<SampleEvent>();
            sampleEvent.Subscribe(all.Receive, ThreadOption.PublisherThread, true, null);
            // The filter lets only even payloads through: 1 is dropped, 2 and 4 are delivered.
            sampleEvent.Subscribe(even.Receive, ThreadOption.PublisherThread, true, payload => payload % 2 == 0);
            var token = sampleEvent.Subscribe(byToken.Receive, ThreadOption.PublisherThread, true, null);

            sampleEvent.Publish(1);
            sampleEvent.Publish(2);
            // Removal by delegate and by the token from Subscribe; afterwards only the filtered
            // subscriber receives 4.
            sampleEvent.Unsubscribe(all.Receive);
            sampleEvent.Unsubscribe(token);
            sampleEvent.Publish(4);

            Assert.Equal(new[] { 1, 2 }, all.Received);
            Assert.Equal(new[] { 2, 4 }, even.Received);
            Assert.Equal(new[] { 1, 2 }, byToken.Received);
        }

        [Fact]
        public void GetEventGivesOneInstancePerTypeFromAnyThread()
        {
            // Eight tasks ask for the event concurrently; Result blocks for each.
            SampleEvent[] events = Enumerable.Range(0, 8)
                .Select(i => Task.Run(() => this.aggregator.GetEvent<SampleEvent>()))
                .Select(task => task.Result)
                .ToArray();

            Assert.All(events, e => Assert.Same(this.aggregator.GetEvent<SampleEvent>(), e));
        }

        [Fact]
        public void WeaklyHeldSubscribersAreDroppedOnceCollectedAndStrongOnesAreKept()
        {
            SampleEvent sampleEvent = this.aggregator.GetEvent<SampleEvent>();
            // Subscribers are created in a separate, non-inlined method so no local of this method
            // keeps them reachable.
            WeakReference weak = SubscribeAndForget(sampleEvent, false);
            WeakReference strong = SubscribeAndForget(sampleEvent, true);

            // Collect, run finalizers and collect again, so the weakly held subscriber is gone
            // before the publish.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            sampleEvent.Publish(5);

            Assert.False(weak.IsAlive);
            // The strong subscription keeps its target alive, so the cast is on a live object that
            // got 5.
            Assert.Equal(new[] { 5 }, ((Subscriber)strong.Target).Received);
        }

        [Fact]
        public void WithALocatorSubscriptionsAndPublicationsAreLoggedAndHandlersGoToTheDispatcher()
        {
            using (var folder = new LogFolder())
            {
                folder.Logger.SetLogSetting(RalsatraLogDestination.Service, true, false, RalsatraLogLevel.Verbose, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
                folder.Logger.UpdateLogSettings();
                // The dispatcher's thread is new and never started, so the test thread is not the
                // dispatcher thread and handlers are queued.
                var dispatcher = new RecordingDispatcher(new Thread(() => { }));
                new TestServiceLocator().Serve<IRalsatraLoggerFacade>(folder.Logger).Serve<IDispatcher>(dispatcher).Install();
                var subscriber = new Subscriber();
                SampleEvent sampleEvent = this.aggregator.GetEvent<SampleEvent>();

                var token = sampleEvent.Subscribe(subscriber.Receive, ThreadOption.PublisherThread, true, null);
                // The same handler again, which the log reports as a duplicate while it is still
                // delivered twice.
                sampleEvent.Subscribe(subscriber.Receive, ThreadOption.PublisherThread, true, null);
                sampleEvent.Publish(3);

                Assert.Empty(subscriber.Received);
                // Three queued calls are expected; running them delivers 3 to each of the two
                // subscriptions.
                Assert.Equal(3, dispatcher.RunQueued());
                Assert.Equal(new[] { 3, 3 }, subscriber.Received);
                sampleEvent.Unsubscribe(token);
                // One removal by token and one by delegate, logged as two identical lines.
                sampleEvent.Unsubscribe(subscriber.Receive);

                // Each line is cut from 12 characters past the start of "Verbose", leaving only
                // the message text.
                string[] messages = folder.Read(RalsatraLogDestination.Service)
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Substring(line.IndexOf("Verbose", StringComparison.Ordinal) + 12))
                    .ToArray();
                Assert.StartsWith("Event Aggregator >> New Subscription >> Caller: " + typeof(Subscriber).FullName + ", Subscriber: SampleEvent", messages[0]);
                Assert.StartsWith("Event Aggregator >> New Subscription", messages[1]);
                Assert.StartsWith("Event Aggregator >> Duplicate Subscription >> Caller: " + typeof(Subscriber).FullName, messages[2]);
                Assert.Equal("Event Aggregator >> Publisher: SampleEvent (HashCode: {1}).", messages[3]);
                Assert.Equal("Event Aggregator >> Remove Subscription >> Caller: " + typeof(Subscriber).FullName + ", Subscriber: SampleEvent.", messages[4]);
                Assert.Equal(messages[4], messages[5]);
                // Exactly six lines: two subscriptions, the duplicate notice, the publication and
                // two removals.
                Assert.Equal(6, messages.Length);
            }
        }

        [Fact]
        public void StaticHandlersAreLoggedUnderTheirDeclaringTypeAndUnsubscribed()
        {
            using (var folder = new LogFolder())
            {
                folder.Logger.SetLogSetting(RalsatraLogDestination.Service, true, false, RalsatraLogLevel.Verbose, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
                folder.Logger.UpdateLogSettings();
                new TestServiceLocator().Serve<IRalsatraLoggerFacade>(folder.Logger).Install();
                SampleEvent sampleEvent = this.aggregator.GetEvent<SampleEvent>();
                // The static list outlives each test, so it is cleared first.
                StaticSubscriber.Received.Clear();

                sampleEvent.Subscribe(StaticSubscriber.Receive, ThreadOption.PublisherThread, true, null);
                sampleEvent.Publish(1);
                sampleEvent.Unsubscribe(StaticSubscriber.Receive);
                sampleEvent.Publish(2);
                // Subscribing with keepAlive false still delivers 3, since a static handler has no
                // target to be collected.
                var token = sampleEvent.Subscribe(StaticSubscriber.Receive, ThreadOption.PublisherThread, false, null);
                sampleEvent.Publish(3);
                sampleEvent.Unsubscribe(token);
                sampleEvent.Publish(4);

                Assert.Equal(new[] { 1, 3 }, StaticSubscriber.Received);
                // Static handlers are logged under their declaring type.
                Assert.Contains("Remove Subscription >> Caller: " + typeof(StaticSubscriber).FullName, folder.Read(RalsatraLogDestination.Service));
            }
        }

        [Fact]
        public void OnTheDispatcherThreadHandlersRunAtOnce()
        {
            // The dispatcher is bound to the test thread, which is also the publishing thread.
            var dispatcher = new RecordingDispatcher(Thread.CurrentThread);
            new TestServiceLocator().Serve<IDispatcher>(dispatcher).Install();
            var subscriber = new Subscriber();
            SampleEvent sampleEvent = this.aggregator.GetEvent<SampleEvent>();
            sampleEvent.Subscribe(subscriber.Receive, ThreadOption.PublisherThread, true, null);

            sampleEvent.Publish(8);

            Assert.Equal(new[] { 8 }, subscriber.Received);
            // Nothing was queued: the handler ran inline.
            Assert.Equal(0, dispatcher.QueuedCount);
        }

        /// <summary>
        /// NoInlining keeps the subscriber local inside this call's frame, so after it returns only
        /// the event can reach the subscriber.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference SubscribeAndForget(SampleEvent sampleEvent, bool keepAlive)
        {
            var subscriber = new Subscriber();
            sampleEvent.Subscribe(subscriber.Receive, ThreadOption.PublisherThread, keepAlive, null);
            return new WeakReference(subscriber);
        }

        internal static class StaticSubscriber
        {
            /// <summary>
            /// Shared by all tests that use this class; cleared before use.
            /// </summary>
            public static List<int> Received { get; } = new List<int>();

            public static void Receive(int payload)
            {
                Received.Add(payload);
            }
        }

        internal sealed class Subscriber
        {
            public List<int> Received { get; } = new List<int>();

            public void Receive(int payload)
            {
                this.Received.Add(payload);
            }
        }
    }
}
