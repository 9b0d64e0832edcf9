/*
 * Checks the framework's utility helpers and wrappers one at a time: hashing and secure strings,
 * exception-chain search, marshaling struct arrays through unmanaged memory, reading property
 * names from expressions, converting between XDocument and XmlDocument, the synchronous and
 * background operation executors, the scheduler provider, the clock wrapper and password equality.
 * Each test builds its own inputs and shares no state with the others.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Tests.Model;
using Ralsatra.ApplicationFramework.Foundation.Utility;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Utility
{
    /// <summary>
    /// Sequential layout with blittable fields gives the struct a fixed unmanaged layout, which the
    /// marshaling round trip depends on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Reading
    {
        public int Channel;
        public double Value;
    }

    public class UtilityTests
    {
        [Fact]
        public void HashesAreTheBase64Sha256OfTheUtf16Text()
        {
            string hash = EncryptionHelper.GetHashedString("secret");

            using (SHA256 sha = SHA256.Create())
            {
                // Encoding.Unicode is UTF-16 little-endian, so the six characters of "secret"
                // become 12 bytes before hashing.
                Assert.Equal(Convert.ToBase64String(sha.ComputeHash(Encoding.Unicode.GetBytes("secret"))), hash);
            }

            // SHA-256 gives 32 bytes; Base64 turns the first 30 into 40 characters and the last 2
            // into 4 more with one padding character, 44 in all.
            Assert.Equal(44, hash.Length);
            Assert.Equal(hash, EncryptionHelper.GetHashedString("secret"));
            Assert.NotEqual(hash, EncryptionHelper.GetHashedString("Secret"));
            Assert.Throws<ArgumentNullException>(() => EncryptionHelper.GetHashedString(null));
        }

        [Fact]
        public void SecureStringsRoundTrip()
        {
            using (var secure = EncryptionHelper.ToSecureString("p@ss wörd"))
            {
                // The secure string comes back sealed against further changes.
                Assert.True(secure.IsReadOnly());
                Assert.Equal("p@ss wörd", EncryptionHelper.ToInsecureString(secure));
            }

            Assert.Throws<ArgumentNullException>(() => EncryptionHelper.ToSecureString(null));
        }

        [Fact]
        public void ExceptionSearchFindsTheExactTypeWithinTheNestingLevel()
        {
            var exception = new InvalidOperationException("outer", new AggregateException(new ArgumentNullException("x")));
            var chain = new Exception("top", new InvalidOperationException("middle", new ArgumentException("bottom")));

            Assert.True(exception.IsOrContainsExceptionOfType<InvalidOperationException>());
            Assert.True(exception.IsOrContainsExceptionOfType<ArgumentNullException>());
            // ArgumentNullException derives from ArgumentException yet does not match, so the
            // search is for the exact type.
            Assert.False(exception.IsOrContainsExceptionOfType<ArgumentException>());
            // In chain the ArgumentException sits two InnerException steps below the top: a limit
            // of 1 stops short of it, a limit of 2 reaches it, and a negative limit finds nothing,
            // not even the top Exception itself.
            Assert.False(chain.IsOrContainsExceptionOfType<ArgumentException>(1));
            Assert.True(chain.IsOrContainsExceptionOfType<ArgumentException>(2));
            Assert.False(chain.IsOrContainsExceptionOfType<Exception>(-1));
        }

        [Fact]
        public void StructArraysRoundTripThroughUnmanagedMemory()
        {
            var readings = new[] { new Reading { Channel = 1, Value = 0.5 }, new Reading { Channel = 2, Value = -3.25 } };
            var grid = new Reading[2, 3];
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    grid[i, j] = new Reading { Channel = (i * 10) + j, Value = i - j };
                }
            }

            Reading[] back = MarshalingHelper.StructArrayFromIntPtr<Reading>(MarshalingHelper.IntPtrFromStructArray(readings), readings.Length);
            // The grid is read back with its counts of 2 rows and 3 columns; element (i, j) holds
            // channel i*10+j and value i-j, so (1, 2) has channel 12 and value -1, and Cast
            // enumerates both grids row by row, so elements read back in the wrong order would
            // make the sequences differ.
            Reading[,] gridBack = MarshalingHelper.StructArray2DimFromIntPtr<Reading>(MarshalingHelper.IntPtrFromStructArray2Dim(grid), 2, 3);

            Assert.Equal(readings, back);
            Assert.Equal(grid.Cast<Reading>(), gridBack.Cast<Reading>());
        }

        [Fact]
        public void PropertyNamesAreReadFromMemberExpressions()
        {
            Assert.Equal("Name", PropertyHelper.GetPropertyName<Sample>(x => x.Name));
            Assert.Equal("Volume", PropertyHelper.GetPropertyName<Sample>(x => x.Volume));

            // A method call is not a member access and is rejected; the message is checked with
            // StartsWith because ArgumentException appends the parameter name.
            var call = Assert.Throws<ArgumentException>(() => PropertyHelper.GetPropertyName<Sample>(x => x.ToString()));
            Assert.StartsWith(TechnicalMessages.PropertyHelper_InvalidPropertyExpressionException, call.Message);
            Assert.Equal("expression", call.ParamName);
            Assert.Throws<ArgumentNullException>(() => PropertyHelper.GetPropertyName<Sample>(null));
        }

        [Fact]
        public void DocumentsConvertBetweenXDocumentAndXmlDocument()
        {
            var document = XDocument.Parse("<order number=\"17\"><item sku=\"A-1\">2</item></order>");

            XDocument back = document.ToXmlDocument().ToXDocument();

            Assert.Equal("order", document.ToXmlDocument().DocumentElement.Name);
            Assert.True(XNode.DeepEquals(document, back));
        }

        [Fact]
        public void TheSynchronousExecutorRunsFunctionAndCallbackOnTheCallingThreadBeforeItReturns()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            int functionThread = 0;
            int callbackResult = 0;

            Task<int> task = new ViewModelSynchronousOperationExecutor().Execute(
                () => { functionThread = Thread.CurrentThread.ManagedThreadId; return 21; },
                t => callbackResult = t.Result * Thread.CurrentThread.ManagedThreadId / caller,
                TaskScheduler.Default);

            // Asserted straight after Execute returns, with no waiting, so the function and the
            // callback must both have run before Execute returned.
            Assert.Equal(caller, functionThread);
            Assert.Equal(21, callbackResult);
            Assert.Equal(21, task.Result);
        }

        [Fact]
        public void TheAsyncExecutorRunsTheFunctionInTheBackgroundAndTheCallbackOnTheGivenScheduler()
        {
            var release = new ManualResetEventSlim();
            var called = new ManualResetEventSlim();
            TaskScheduler callbackScheduler = null;
            int callbackResult = 0;

            Task<int> task = new ViewModelAsyncOperationExecutor().Execute(
                () => { release.Wait(); return 42; },
                t => { callbackResult = t.Result; callbackScheduler = TaskScheduler.Current; called.Set(); },
                TaskScheduler.Default);

            // The function is still blocked on release, so Execute must have returned without
            // running it on the calling thread.
            Assert.False(task.IsCompleted);
            release.Set();
            Assert.True(called.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(42, callbackResult);
            // Inside the callback TaskScheduler.Current is the scheduler that was passed to
            // Execute.
            Assert.Same(TaskScheduler.Default, callbackScheduler);
        }

        [Fact]
        public void TheSchedulerProviderNeedsASynchronizationContext()
        {
            var provider = new TaskSchedulerProvider();
            Exception withoutContext = null;
            TaskScheduler withContext = null;
            // A newly created thread has no SynchronizationContext, so the first call sees none
            // whatever context the test runner uses.
            var thread = new Thread(() =>
            {
                withoutContext = Record.Exception(() => provider.GetFromCurrentSynchronizationContext());
                // SetSynchronizationContext affects only this thread.
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                withContext = provider.GetFromCurrentSynchronizationContext();
            });

            thread.Start();
            thread.Join();

            Assert.IsType<InvalidOperationException>(withoutContext);
            Assert.NotNull(withContext);
        }

        [Fact]
        public void TheDateTimeWrapperGivesTheCurrentTime()
        {
            DateTime before = DateTime.Now;
            var clock = new DateTimeWrapper();

            // The wrapper's time must fall between the two readings of DateTime.Now taken around
            // it.
            Assert.InRange(clock.Now, before, DateTime.Now);
            Assert.Equal(DateTime.Today, clock.Today);
        }

        [Fact]
        public void PasswordWrappersAreEqualByPasswordAndNeverShowIt()
        {
            var wrapper = new PasswordWrapper("secret");

            Assert.Equal(new PasswordWrapper("secret"), wrapper);
            Assert.Equal(new PasswordWrapper("secret").GetHashCode(), wrapper.GetHashCode());
            Assert.NotEqual(new PasswordWrapper("other"), wrapper);
            // Two wrappers created without a password are equal.
            Assert.Equal(new PasswordWrapper(), new PasswordWrapper());
            // A plain string is not equal to a wrapper even when it holds the same text.
            Assert.False(wrapper.Equals("secret"));
            // ToString must not reveal the password.
            Assert.DoesNotContain("secret", wrapper.ToString());
        }
    }
}
