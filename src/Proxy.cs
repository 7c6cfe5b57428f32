/*
 * Launches a server executable and then stays alive until that server signals over a local named
 * pipe. Main first takes a named system mutex so that a second launcher exits early. It then reads
 * an install path from a COM options object, builds the server's command line from its own
 * arguments plus /proxycall, starts the server and blocks reading the pipe. Any exception along
 * the way is logged and sets exit code 1.
 */
using NetNGOptMan;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

namespace SIDIIN
{
    public class Proxy
    {
        private static readonly Logger Logger = new Logger("SidiinProxy");

        /// <summary>
        /// The mutex is held in a static field, so its handle and any ownership taken in
        /// EnsureSingleProxyInstance last for the whole process; other launchers open the same
        /// named mutex.
        /// </summary>
        private static readonly Mutex ProxyToProxyMutex = new Mutex(false, "{CA4CAEA0-740E-4326-9A16-E46BF72AD213}");

        /// <summary>
        /// Exit code used when another launcher already owns the mutex.
        /// </summary>
        private static readonly int SE_ERR_ACCESSDENIED = 5;

        private static void Main(string[] args)
        {
            try
            {
                Logger.Info("**************************************************");

                Logger.Info(
                    $"SidiinProxy 'v{Assembly.GetExecutingAssembly().GetName().Version}' (id={Process.GetCurrentProcess().Id}) has been started on machine '{Environment.MachineName}'.");

                if (!EnsureSingleProxyInstance())
                {
                    Environment.Exit(SE_ERR_ACCESSDENIED);
                }

                // The server is started before the pipe connect because the connect waits for the
                // server's pipe to become available.
                ProcessStartInfo processStartInfo = PrepareSidiinProcessStartInfo(args);

                StartSidiinProcess(processStartInfo);

                ConnectAndWaitForShutdownSignal();
            }
            catch (Exception ex)
            {
                Logger.Error($"SidiinProxy error. Exception was '{ex.Message}'.");

                // Exit code 1 marks a failure in any step; the finally block still writes the
                // shutdown lines.
                Environment.ExitCode = 1;
            }
            finally
            {
                Logger.Info($"SidiinProxy (id={Process.GetCurrentProcess().Id}) will shutdown now.");

                Logger.Info("**************************************************");
            }
        }

        private static bool EnsureSingleProxyInstance()
        {
            try
            {
                // A zero timeout makes this a non-blocking test that succeeds only if no other
                // process currently owns the named mutex.
                if (!ProxyToProxyMutex.WaitOne(TimeSpan.Zero, true))
                {
                    Logger.Warn("Detected proxy double start.");

                    return false;
                }

                return true;
            }
            catch (AbandonedMutexException)
            {
                // The previous owner ended without releasing the mutex; the wait still acquired it.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error during proxy double start detection. Exception was '{ex.Message}'.");

                // Any other failure in the check is treated as a double start, so the launcher refuses
                // to run rather than risk two copies.
                return false;
            }
        }

        private static ProcessStartInfo PrepareSidiinProcessStartInfo(string[] args)
        {
            // A null manager, from an unregistered ProgID or a failed creation, aborts the launch
            // with an exception that Main logs.
            IOptionsManager optionsManager = TryToGetOptMan();

            if (optionsManager == null)
            {
                throw new Exception("PrepareSidiinProcessStartInfo failed, because optMan == null");
            }

            // With an empty default, an unset option and an empty value are both rejected by the
            // check below.
            string sidexisPath = optionsManager.GetOption("sidexispath", string.Empty);

            if (string.IsNullOrEmpty(sidexisPath))
            {
                throw new Exception("PrepareSidiinProcessStartInfo failed, because option 'sidexispath' is not set");
            }

            ProcessStartInfo processStartInfo = new ProcessStartInfo();

            // Example: a configured path of C:\App\Bin resolves to C:\App\SidiinServer.exe, one
            // folder above it.
            processStartInfo.FileName = Path.GetFullPath(Path.Combine(sidexisPath, "..\\SidiinServer.exe"));

            // Each argument goes through CorrectArgument and the results are joined with single
            // spaces; with no arguments, Arguments stays null and the append below yields "
            // /proxycall".
            for (int i = 0; i < args.Length; i++)
            {
                if (i == 0)
                {
                    processStartInfo.Arguments = CorrectArgument(args[0]);
                }
                else
                {
                    processStartInfo.Arguments += " " + CorrectArgument(args[i]);
                }
            }

            // The marker is always appended last, after every forwarded argument.
            processStartInfo.Arguments += " /proxycall";

            return processStartInfo;
        }

        private static void StartSidiinProcess(ProcessStartInfo processStartInfo)
        {
            Logger.Info($"Starting SidiinServer process '{processStartInfo.FileName}'...");

            // The started process is neither kept nor awaited; the launcher follows the server
            // only through the pipe.
            Process.Start(processStartInfo);
        }

        private static void ConnectAndWaitForShutdownSignal()
        {
            NamedPipeClientStream namedPipeClientStream = null;

            try
            {
                // A value of zero means no timeout, and Connect without an argument then waits
                // indefinitely.
                int connectionTimeoutInMilliseconds = GetConnectionTimeoutInMilliseconds();

                Logger.Info("Connecting to SIDIIN pipe server...");

                // Identification lets the server tell who connected but not act as that user.
                namedPipeClientStream = new NamedPipeClientStream(
                                                        ".", // local machine
                                                        "sidiinpipe",
                                                        PipeDirection.InOut,
                                                        PipeOptions.None,
                                                        TokenImpersonationLevel.Identification
                                                      );

                if (connectionTimeoutInMilliseconds > 0)
                {
                    namedPipeClientStream.Connect(connectionTimeoutInMilliseconds);
                }
                else
                {
                    namedPipeClientStream.Connect();
                }

                Logger.Info("Connecting to SIDIIN pipe server... Connected.");

                using (StreamReader streamReader = new StreamReader(namedPipeClientStream))
                {
                    Logger.Info("Waiting until shutdown is signaled from SIDIIN pipe server...");

                    string line;
                    do
                    {
                        // ReadLine returns null once the server closes its end, which also ends
                        // the loop; any other lines are skipped until one starts with READY.
                        line = streamReader.ReadLine();
                    } while (line != null && !line.StartsWith("READY"));

                    if (line != null)
                    {
                        Logger.Info("Waiting until shutdown is signaled from SIDIIN pipe server... Signaled.");
                    }
                    else
                    {
                        Logger.Warn("Waiting until shutdown is signaled from SIDIIN pipe server... Signaled, but received null message.");
                    }
                }

                namedPipeClientStream.Close();

                Logger.Info("Disconnected from SIDIIN pipe server.");
            }
            catch (TimeoutException)
            {
                // Only a connect timeout is caught here, and it ends the wait without setting an
                // error exit code; other exceptions propagate to Main.
                Logger.Warn("A timeout was reached while waiting for SIDIIN pipe server connection.");
            }
            finally
            {
                namedPipeClientStream?.Dispose();
            }
        }

        private static int GetConnectionTimeoutInMilliseconds()
        {
            // The 300-second default remains when the setting is missing or not an integer,
            // because int.Parse throws and the empty catch keeps the default.
            int timeoutInSeconds = 300;

            try
            {
                timeoutInSeconds = int.Parse(ConfigurationManager.AppSettings["ConnectionTimeoutInSeconds"]);

                // Negative values are clamped to 0, which disables the timeout.
                if (timeoutInSeconds < 0)
                {
                    timeoutInSeconds = 0;
                }
            }
            catch
            {
            }

            if (timeoutInSeconds > 0)
            {
                Logger.Info($"Using a connection timeout of '{timeoutInSeconds}' seconds.");
            }
            else
            {
                Logger.Info("Connection timeout is disabled.");
            }

            // Example: a setting of 45 returns 45000 milliseconds, and 0 returns 0.
            return timeoutInSeconds * 1000;
        }

        private static string CorrectArgument(string argument)
        {
            string correctedArgument = argument;

            // Only switches starting with / are rewritten, and only when splitting on = gives
            // exactly two parts. For example, /path=C:\My Data becomes /path="C:\My Data", so the
            // space survives the joined command line, while /a=b=c or a bare /flag passes
            // unchanged.
            if (argument.StartsWith("/"))
            {
                string[] nameAndValue = argument.Split(new[] { "=" }, StringSplitOptions.None);

                if (nameAndValue.Length == 2)
                {
                    correctedArgument = nameAndValue[0] + "=\"" + nameAndValue[1] + "\"";
                }
            }

            return correctedArgument;
        }

        private static IOptionsManager TryToGetOptMan()
        {
            try
            {
                // GetTypeFromProgID returns null for an unregistered ProgID rather than throwing,
                // and that case is passed on as null.
                Type typeFromProgID = Type.GetTypeFromProgID("SIDEXISNG.OptionsManager");

                if (typeFromProgID == null)
                {
                    return null;
                }

                // The cast goes through the COM interface query; a failure here or during creation
                // is logged and mapped to null.
                return (IOptionsManager)Activator.CreateInstance(typeFromProgID);
            }
            catch (Exception ex)
            {
                Logger.Error($"[GetOptMan] Error creating OptionsManager. Exception was '{ex.Message}'.");

                return null;
            }
        }
    }
}
