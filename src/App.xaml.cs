using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using OwsCore.Shell;
using OwsCore.Tools.Extensions.Container;
using OwsCore.Tools.Extensions.Logging;
using OwsCore.Tools.Extensions.Logging.Contracts;
using SIDIIN.BootstrapperConfigurations;
using SIDIIN.Business;

namespace SIDIIN
{
    /// <summary>
    /// Starts SIDIIN. A start while SIDIIN already runs only hands its request to the running
    /// instance.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILogger Logger = LoggerService.GetInstance().GetLogger(typeof(App));

        private static Mutex _singleInstanceMutex;
        private static OwsContainer _container;
        private static SidiinModel _sidiinModel;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => OnUnhandledException((Exception)args.ExceptionObject);
            DispatcherUnhandledException += (sender, args) => OnUnhandledException(args.Exception);

            // SidiinInfo reads the request's arguments from this file, also in the running
            // instance that the event below wakes.
            SaveCommandLineArgs(e.Args);

            bool createdNew;
            _singleInstanceMutex = new Mutex(true, "{6B0E6F0C-2F0B-4E8A-9C55-3E1D2C7A9F41}", out createdNew);
            if (!createdNew)
            {
                Logger.Info("SIDIIN already runs. The request is handed to the running instance.");
                EventWaitHandleHelper.GetEventWaitHandle("SidiinProxyEvent", Logger).Set();
                Shutdown(0);
                return;
            }

            _container = new OwsContainer();
            var configurations = SidiinBootstrapperConfigurationFactory.GetConfiguration().ToList();
            configurations.ForEach(configuration => configuration.ConfigureContainer(_container));
            var mappings = new OwsRegionAdapterMappings();
            configurations.ForEach(configuration => configuration.ConfigureRegionAdapterMappings(_container, mappings));
            configurations.ForEach(configuration => configuration.InitializeComponents(_container));

            new SidexisPipeServer().WaitForSidexisConnectionAsync();

            _sidiinModel = _container.Resolve<SidiinModel>();
            var mainWindow = _container.Resolve<MainWindow>();
            MainWindow = mainWindow;
            // Closing only hides SIDIIN until the next request; the model decides what happens.
            mainWindow.Closing += (sender, args) =>
            {
                args.Cancel = true;
                _sidiinModel.OnClosing();
            };
            mainWindow.Show();
            _sidiinModel.Initialize();
        }

        /// <summary>
        /// Ends the process with the exit code, from any thread, and does not return. A launcher
        /// that started this process waits on the pipe; before SidiinModel has its pipe server it
        /// is answered here.
        /// </summary>
        public static void EndSidiinApplication(int exitCode)
        {
            Logger.Info($"SIDIIN ends with exit code {exitCode}.");
            if ((_sidiinModel == null || _sidiinModel.PipeServer == null) && Environment.GetCommandLineArgs().Contains("/proxycall"))
            {
                new SidiinPipeServer().InitializeAndWriteMessageToClientSync();
            }
            Environment.Exit(exitCode);
        }

        private static void SaveCommandLineArgs(string[] args)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Evvovik\Sidiin");
            Directory.CreateDirectory(folder);
            using (var stream = File.Create(Path.Combine(folder, @"cmdline.bin")))
            {
                new BinaryFormatter().Serialize(stream, args);
            }
        }

        private static void OnUnhandledException(Exception exception)
        {
            Logger.Error("An unhandled exception occurred. SIDIIN will shut down.", exception);
            try
            {
                _container.Resolve<SidiinOutput>().WriteUnhandledExceptionToSidiinOut();
            }
            catch (Exception writeException)
            {
                Logger.Error("Could not write the unhandled exception to Sidiin_out.ini.", writeException);
            }
            EndSidiinApplication(1);
        }
    }
}
