/*
 * Writes timestamped, level-tagged lines to a per-name log file under the machine's common
 * application data folder. Each level method adds a fixed-width tag and hands the line to Log. Log
 * creates the folder and file when they are missing and appends one line, and any I/O failure is
 * dropped without notice.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SIDIIN
{
    public class Logger
    {
        private readonly string _filePathLogFile;

        private string _pathToLogFolder;

        public Logger(string loggerName)
        {
            _pathToLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evvovik\\Log\\Sidexis4");

            _filePathLogFile = Path.Combine(_pathToLogFolder, $"{loggerName}.log");
        }

        public void Info(string message)
        {
            Log("[Info ] " + message);
        }

        public void Error(string message)
        {
            Log("[Error] " + message);
        }

        public void Warn(string message)
        {
            Log("[Warn ] " + message);
        }

        public void Debug(string message)
        {
            Log("[Debug] " + message);
        }

        /// <summary>
        /// Every exception is swallowed so that a logging failure never reaches the caller; the
        /// line is simply lost.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                EnsureLogFileExists();

                File.AppendAllText(_filePathLogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} {message}{Environment.NewLine}");
            }
            catch
            {
            }
        }

        /// <summary>
        /// The folder has to exist before the file can be created. The file is created empty and
        /// its handle is closed at once, so the following append can open it.
        /// </summary>
        private void EnsureLogFileExists()
        {
            if (!Directory.Exists(_pathToLogFolder))
            {
                Directory.CreateDirectory(_pathToLogFolder);
            }

            if (!File.Exists(_filePathLogFile))
            {
                using (File.Create(_filePathLogFile))
                {
                }
            }
        }
    }
}
