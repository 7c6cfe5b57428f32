using System;
using System.Diagnostics;
using System.IO;

namespace SIDIIN
{
    /// <summary>
    /// Writes timestamped lines to one file per logger name under the shared application data
    /// folder, so every user of the machine logs to the same place.
    /// </summary>
    public class Logger
    {
        private readonly string _filePathLogFile;

        private string _pathToLogFolder;

        public Logger(string loggerName)
        {
            string text = "Evvovik\\Log\\Sidexis4";

            string text2 = $"{loggerName}.log";

            _pathToLogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), text);

            _filePathLogFile = Path.Combine(_pathToLogFolder, text2);
        }

        public void Info(string message)
        {
            string message2 = "[Info ] " + message;

            Log(message2);
        }

        public void Error(string message)
        {
            string message2 = "[Error] " + message;

            Log(message2);
        }

        public void Warn(string message)
        {
            string message2 = "[Warn ] " + message;

            Log(message2);
        }

        public void Debug(string message)
        {
            string message2 = "[Debug] " + message;

            Log(message2);
        }

        /// <summary>
        /// Swallows every failure, so a missing folder, a locked file or a full disk never stops
        /// the caller; such a line is simply lost.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                EnsureLogFileExists();

                string stime = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} ";

                File.AppendAllText(_filePathLogFile, stime + message + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The folder is created on first write rather than in the constructor, so a folder deleted
        /// while running is recreated on the next line.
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
