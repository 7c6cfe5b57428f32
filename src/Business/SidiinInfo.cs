/*
 * Finds the directory that holds the in and out ini files and builds their paths from it. The
 * argument list comes from a serialized string array file in the roaming application data folder
 * if that file can be read, and otherwise from the process command line. The first argument
 * containing /datapath= or -datapath= supplies the directory, with quotes removed. If no argument
 * does, a default folder under application data is created if needed and used. The constructor
 * resolves the directory once and logs it.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using FluentNHibernate.Conventions;
using OwsCore.Tools.Extensions.Logging.Contracts;
using System.Runtime.Serialization.Formatters.Binary;

namespace SIDIIN.Business
{
    public class SidiinInfo
    {
        private readonly ILogger _logger;

        public string ConfigFileDirectory { get; private set; }

        public SidiinInfo(ILoggerService loggerService)
        {
            _logger = loggerService.GetLogger(GetType());
            SetPathFromCmdLineParams();
			_logger.Info(string.Format("Directory for Sidiin .ini files {0} ", ConfigFileDirectory));
        }

        public string SidiinInFilePath
        {
            get
            {
                return Path.Combine(ConfigFileDirectory, @"Sidiin_in.ini");
            }
        }

        public string SidiinOutFilePath
        {
            get
            {
                return Path.Combine(ConfigFileDirectory, @"Sidiin_out.ini");
            }
        }

        private string GetDefaultPath()
        {
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                @"Evvovik\sidiin");
            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);

            return dataFolder;
        }

        public void SetPathFromCmdLineParams()
        {
            var commandLineParams = GetCommandLineArgsFromFile();
            // Null means the file was missing or failed to load, so the real command line is used.
            if (commandLineParams == null)
                commandLineParams = Environment.GetCommandLineArgs();
            var confLocation = string.Empty;
            // The first matching argument wins. Example: -datapath="D:\cfg" yields D:\cfg. An
            // argument of just /datapath= leaves the value empty, so the default folder is chosen
            // below.
            foreach (var param in commandLineParams)  
            {
                if (param.Contains("/datapath="))
                {
                    confLocation = param.Replace("/datapath=", string.Empty);
                    confLocation = confLocation.Replace("\"", string.Empty);
                    break;
                }

                if (param.Contains("-datapath="))
                {
                    confLocation = param.Replace("-datapath=", string.Empty);
                    confLocation = confLocation.Replace("\"", string.Empty);
                    break;
                }
            }

            ConfigFileDirectory = confLocation.IsEmpty() ? GetDefaultPath() : confLocation;
        }

        private string[] GetCommandLineArgsFromFile()
        {
            var sidiinAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Evvovik\Sidiin");
            var sidiinPathFile = Path.Combine(sidiinAppDataFolder, @"cmdline.bin");

            try
            {
                if (!Directory.Exists(sidiinAppDataFolder))
                    return null;
                if (!File.Exists(sidiinPathFile))
                    return null;

                // The cast to string[] fails when the file holds a lone string; that exception,
                // like any read or deserialization error, is logged and turned into null.
                return (string[])ConvertByteArrayToObject(File.ReadAllBytes(sidiinPathFile));
            }
            catch (Exception exception)
            {
                _logger.Error("An exception was caught in LoadCommandLineArgs.", exception);
                return null;
            }
        }

        public static Object ConvertByteArrayToObject(byte[] ba)
        {
            var formatter = new BinaryFormatter();
            formatter.Binder = new StringArrayOnlyBinder();
            Stream ms = new MemoryStream(ba);
            return formatter.Deserialize(ms);
        }

        /// <summary>
        /// Resolves types by full name only and ignores the assembly name; any type other than
        /// string[] or string makes deserialization throw SerializationException.
        /// </summary>
        private sealed class StringArrayOnlyBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName)
                    return typeof(string[]);
                if (typeName == typeof(string).FullName)
                    return typeof(string);
                throw new SerializationException(string.Format("Type {0} is not allowed.", typeName));
            }
        }
    }
}
