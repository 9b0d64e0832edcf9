/*
 * Checks that a RalsatraMessage renders its resource text with the supplied argument. With only
 * one argument given, the "{1}" placeholder stays in the output unchanged.
 */
using System.Globalization;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Internationalization;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Internationalization
{
    public class RalsatraMessageTests
    {
        [Fact]
        public void MessageRendersTheLogMessagesTextWithItsArgument()
        {
            var message = new RalsatraMessage(LogMessages.MessageKeys.EventAggregatorEventBase_Publish_LogMsg, "SampleEvent");

            Assert.Equal("Event Aggregator >> Publisher: SampleEvent (HashCode: {1}).", message.ToString(CultureInfo.InvariantCulture));
        }
    }
}
