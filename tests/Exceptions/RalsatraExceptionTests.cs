/*
 * Checks the exception types built on RalsatraException. Each one renders its RalsatraMessage as
 * the exception message, keeps its inner exception, falls back to a fixed text when built without
 * a message, survives binary serialization, and formats a chain of exceptions through ToString in
 * several output modes. Message always uses the same key and the argument 3, so every expected
 * string has the shape "[text:<3>].". Thrown raises and catches an exception so that it carries a
 * stack trace, which the ToString assertions look for.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Internationalization;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Exceptions
{
    public class RalsatraExceptionTests
    {
        private static readonly string NewLine = Environment.NewLine;

        /// <summary>
        /// Only the text varies between test messages, so assertions can compare against the
        /// literal "[text:&lt;3&gt;].".
        /// </summary>
        private static RalsatraMessage Message(string text)
        {
            return new RalsatraMessage(LogMessages.MessageKeys.Session_InformationString, text, 3);
        }

        /// <summary>
        /// A newly constructed exception has no stack trace until it is thrown. The ToString test
        /// expects the trace to mention this helper.
        /// </summary>
        private static TException Thrown<TException>(Func<TException> create) where TException : Exception
        {
            try
            {
                throw create();
            }
            catch (TException ex)
            {
                return ex;
            }
        }

        [Fact]
        public void EachExceptionCarriesTheTextOfItsMessageAndItsInnerException()
        {
            // Activator.CreateInstance picks a constructor by the runtime types of the arguments.
            // Each listed type therefore needs both a (message, inner) constructor and a
            // RalsatraMessageBase constructor, or the call throws MissingMethodException.
            var types = new[] { typeof(RalsatraException), typeof(PersistenceException), typeof(OptimisticLockException), typeof(InvalidXMLDataException), typeof(SessionControllerException), typeof(SignatureNotFoundException), typeof(RalsatraServiceFileNotFoundException), typeof(RalsatraServiceFileUnauthorizedException) };
            var inner = new InvalidOperationException("cause");

            foreach (Type type in types)
            {
                var exception = (RalsatraException)Activator.CreateInstance(type, Message("failed"), inner);
                Assert.Equal("[failed:<3>].", exception.Message);
                Assert.Same(inner, exception.InnerException);
                // The cast to RalsatraMessageBase steers Activator to the one-argument constructor
                // that takes the base type.
                Assert.Equal("[failed:<3>].", ((RalsatraException)Activator.CreateInstance(type, (RalsatraMessageBase)Message("failed"))).Message);
            }
        }

        [Fact]
        public void WithoutAWrapperTheMessageIsTheFallbackTextKeepingTheBaseMessage()
        {
            // Without a message wrapper, the text starts with a fixed two-line header. It still
            // embeds the standard Exception message between " : " separators.
            string message = new PersistenceException().Message;

            Assert.StartsWith("Ralsatra exception" + NewLine + "This exception does not contain a MessageWrapper object.", message);
            Assert.Contains(" : Exception of type '" + typeof(PersistenceException).FullName + "' was thrown. :", message);
        }

        [Fact]
        public void ASerializedExceptionKeepsItsMessage()
        {
            var exception = new PersistenceException(Message("stored"), new InvalidOperationException("cause"));
            Assert.Equal("[stored:<3>].", exception.Message);
            // This is a BinaryFormatter round trip. The rendered message and the inner exception
            // must both come back from the deserialized copy.
            var formatter = new BinaryFormatter();

            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, exception);
                stream.Position = 0;
                var copy = (PersistenceException)formatter.Deserialize(stream);

                Assert.Equal("[stored:<3>].", copy.Message);
                Assert.Equal("cause", copy.InnerException.Message);
            }
        }

        [Fact]
        public void ToStringGivesTheHeaderOnceThenEachPartAfterABlankLine()
        {
            // The chain is SessionControllerException wrapping PersistenceException, and both are
            // thrown so each has a stack trace.
            var exception = Thrown(() => new SessionControllerException(Message("outer"), Thrown(() => new PersistenceException(Message("inner")))));

            string text = exception.ToString();

            // The header is written once for the whole chain, not once per exception.
            Assert.Single(Regex.Matches(text, Regex.Escape("Exception [Ralsatra Exception' @ ")).Cast<Match>());
            Assert.StartsWith("Exception [Ralsatra Exception' @ ", text);
            // Splitting on blank lines gives three blocks: the header, the outer exception and the
            // inner one. Each exception block lists its message, then its full class name, then
            // its stack trace, each on its own line.
            string[] blocks = text.Split(new[] { NewLine + NewLine }, StringSplitOptions.None);
            Assert.Equal(3, blocks.Length);
            string[] outer = blocks[1].Split(new[] { NewLine }, StringSplitOptions.None);
            Assert.Equal("[outer:<3>].", outer[0]);
            Assert.Equal(typeof(SessionControllerException).FullName, outer[1]);
            Assert.Contains(nameof(Thrown), outer[2]);
            Assert.StartsWith("[inner:<3>]." + NewLine + typeof(PersistenceException).FullName + NewLine, blocks[2]);
        }

        [Fact]
        public void TheModeChoosesThePartsAndPureMessageTextSkipsAMessageEqualToTheInnerOne()
        {
            // The inner exception's message is exactly the outer message as rendered,
            // "[same:<3>].".
            var exception = new RalsatraException(Message("same"), new Exception("[same:<3>]."));

            Assert.Equal("[same:<3>]." + NewLine + typeof(RalsatraException).FullName + NewLine + NewLine + "[same:<3>]." + NewLine + "System.Exception", exception.ToString(CultureInfo.InvariantCulture, ExceptionOutputModes.MessageTextAndClassName));
            // In MessageText mode the inner message is skipped because it equals the outer one, so
            // only one line remains. The other two modes keep both parts, separated by a blank
            // line.
            Assert.Equal("[same:<3>].", exception.ToString(CultureInfo.InvariantCulture, ExceptionOutputModes.MessageText));
            Assert.Equal(typeof(RalsatraException).FullName + NewLine + NewLine + "System.Exception", exception.ToString(CultureInfo.InvariantCulture, ExceptionOutputModes.ClassName));
        }

        [Fact]
        public void TheStaticToStringRendersAnyException()
        {
            var exception = new InvalidOperationException("outer", new ArgumentException("inner"));

            // The static overload renders any Exception, using its Message and its type name. It
            // walks InnerException in the same way as the instance method.
            string text = RalsatraException.ToString(CultureInfo.InvariantCulture, exception, ExceptionOutputModes.MessageTextAndClassName);

            Assert.Equal("outer" + NewLine + "System.InvalidOperationException" + NewLine + NewLine + "inner" + NewLine + "System.ArgumentException", text);
            Assert.StartsWith("Exception [Ralsatra Exception' @ ", RalsatraException.ToString(CultureInfo.InvariantCulture, exception, ExceptionOutputModes.Header));
        }
    }
}
