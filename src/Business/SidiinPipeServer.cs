/*
 * Offers a single-instance named pipe through which a client receives one line, READY. Initialize
 * starts a background thread that creates the server and blocks until a client connects.
 * WriteMessageToClient then sends READY and starts a new listening thread.
 * InitializeAndWriteMessageToClientSync runs the whole cycle on the calling thread. _pipeServer is
 * shared between these threads, and each listener replaces it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using OwsCore.Tools.Extensions.Logging;
using OwsCore.Tools.Extensions.Logging.Contracts;

namespace SIDIIN.Business
{
    public class SidiinPipeServer
    {
        public const string ReadyMessage = "READY";

        public const string PIPE_NAME = "sidiinpipe";

        /// <summary>
        /// volatile so the calling thread sees the instance that the listener thread assigned.
        /// </summary>
        private volatile NamedPipeServerStream _pipeServer;
        private readonly ILogger _logger;

        public SidiinPipeServer()
        {
            _logger = LoggerService.GetInstance().GetLogger(typeof(App));
        }

        public void Initialize()
        {
            var serverThread = new Thread(ServerThread);
            serverThread.Start();
        }

        public void WriteMessageToClient()
        {
            // Returns without starting a new listener while no client is connected.
            if (_pipeServer == null || !_pipeServer.IsConnected)
            {
                _logger.Warn("Sidiin Proxy Pipeserver (still) not connected");
                return;
            }

            var writer = new StreamWriter(_pipeServer);
            try
            {
                writer.WriteLine(ReadyMessage);
                // Disposing the writer flushes the line and also closes the pipe stream, which
                // ends this connection.
                writer.Dispose();
            }
            catch (IOException ex)
            {
                _logger.Error("Exception while communication with sidiin proxy :" + ex.Message);
                _pipeServer.Dispose();
            }
            // Waits for the next client on a new thread, whether or not the write succeeded.
            var serverThread = new Thread(ServerThread);
            serverThread.Start();
        }

        public void InitializeAndWriteMessageToClientSync()
        {
            try
            {
                _pipeServer = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1);
                _pipeServer.WaitForConnection();

                var writer = new StreamWriter(_pipeServer);
                writer.WriteLine(ReadyMessage);
                writer.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception while communication with sidiin proxy :" + ex.Message);
            }
            finally
            {
                // Runs in every case, so the pipe closes after one message or after a failure.
                _pipeServer?.Dispose();
            }
        }

        private void ServerThread()
        {
            // A maximum of 1 server instance allows only one server with this name at a time.
            _pipeServer = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1);
            // Blocks this thread until a client connects.
            _pipeServer.WaitForConnection();
        }
    }
}
