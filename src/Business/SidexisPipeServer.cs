/*
 * Starts a separate thread that opens a single-instance, two-way named pipe called PIPE_NAME,
 * blocks until a client connects, and then ends the application with exit code 0.
 */
using System.IO.Pipes;
using System.Threading;

namespace SIDIIN.Business
{
    public class SidexisPipeServer
    {
        public const string PIPE_NAME = "sidexispipe";
        private NamedPipeServerStream _pipeServer;

        public void WaitForSidexisConnectionAsync()
        {
            new Thread(WaitForAndReactUponSidexisConnection).Start();
        }

        private void WaitForAndReactUponSidexisConnection()
        {
            _pipeServer = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1);
            _pipeServer.WaitForConnection();

            App.EndSidiinApplication(0);
        }
    }
}
