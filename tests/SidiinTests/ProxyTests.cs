/*
 * Checks private static members of Proxy through reflection: argument quoting, waiting on the
 * "sidiinpipe" pipe, and the one-instance check. The pipe tests act as the server themselves,
 * running the blocking call on a pool task so they can write to it. xUnit runs one class's tests
 * one after another, so each pipe server is disposed before the next test starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SIDIIN;
using Xunit;

namespace SidiinTests
{
    public class ProxyTests
    {
        /// <summary>
        /// Looks the method up among Proxy's non-public static members and unwraps the
        /// TargetInvocationException that reflection wraps around any throw, so a test sees the
        /// method's own exception.
        /// </summary>
        private static object Call(string name, params object[] args)
        {
            var method = typeof(Proxy).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Only the first case has a space in its value and is expected quoted; the one with a
        /// second "=" and the one without a leading "/" must come back unchanged.
        /// </summary>
        [Theory]
        [InlineData("/file=a b", "/file=\"a b\"")]
        [InlineData("/a=b=c", "/a=b=c")]
        [InlineData("plain=x", "plain=x")]
        public void CorrectArgument_QuotesOnlyASwitchWithOneEqualsSign(string argument, string expected)
        {
            Assert.Equal(expected, Call("CorrectArgument", argument));
        }

        [Fact]
        public void ConnectAndWaitForShutdownSignal_ReturnsOnReadyAfterOtherLines()
        {
            using (var server = new NamedPipeServerStream("sidiinpipe", PipeDirection.InOut, 1))
            {
                var wait = Task.Run(() => Call("ConnectAndWaitForShutdownSignal"));
                server.WaitForConnection();
                // AutoFlush sends each line through the pipe at once; otherwise "BUSY" and "READY"
                // would sit in the writer's buffer past both waits.
                var writer = new StreamWriter(server) { AutoFlush = true };
                writer.WriteLine("BUSY");

                Assert.False(wait.Wait(500));

                writer.WriteLine("READY");
                Assert.True(wait.Wait(5000));
            }
        }

        [Fact]
        public void ConnectAndWaitForShutdownSignal_ReturnsWhenServerClosesThePipe()
        {
            Task wait;
            using (var server = new NamedPipeServerStream("sidiinpipe", PipeDirection.InOut, 1))
            {
                wait = Task.Run(() => Call("ConnectAndWaitForShutdownSignal"));
                server.WaitForConnection();
            }

            // Leaving the using block closed the pipe under the connected client, and the call
            // must then return rather than block.
            Assert.True(wait.Wait(5000));
        }

        [Fact]
        public void ConnectAndWaitForShutdownSignal_SwallowsTheConfiguredTimeout()
        {
            var stopwatch = Stopwatch.StartNew();

            Call("ConnectAndWaitForShutdownSignal");

            // Nothing serves the pipe here, so only a timeout can end the call; reaching this line
            // means no exception came back through Call.
            Assert.InRange(stopwatch.ElapsedMilliseconds, 900, 10000);
        }

        [Fact]
        public void EnsureSingleProxyInstance_RefusesWhileAnotherThreadHoldsTheMutex()
        {
            bool first = false;
            var held = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The first call's thread blocks in release.Wait, so what that call acquired stays
            // held during the second call; the finally block always releases and joins it.
            var holder = new Thread(() =>
            {
                first = (bool)Call("EnsureSingleProxyInstance");
                held.Set();
                release.Wait();
            });
            holder.Start();
            held.Wait();

            try
            {
                Assert.True(first);
                Assert.False((bool)Call("EnsureSingleProxyInstance"));
            }
            finally
            {
                release.Set();
                holder.Join();
            }
        }
    }
}
