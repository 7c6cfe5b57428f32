// Plain stand-in for the host platform's tools: logging, the INI to XML converter, exceptions,
// UI dispatch, property change notification and events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Xml;
using OwsCore.Tools.Extensions.Configuration.Contracts;
using OwsCore.Tools.Extensions.Events.Contracts;
using OwsCore.Tools.Extensions.Logging.Contracts;
using OwsCore.Tools.Extensions.Threading.Contracts;

namespace OwsCore.Tools.Extensions.Logging.Contracts
{
    public interface ILogger
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface ILoggerService
    {
        ILogger GetLogger(Type type);
    }
}

namespace OwsCore.Tools.Extensions.Logging
{
    /// <summary>
    /// Every logger writes timestamped lines naming its type to one file, sidiin.log, in the
    /// shared log folder. Like the launcher's logger it swallows failures, so a lost line never
    /// stops the caller.
    /// </summary>
    public class LoggerService : ILoggerService
    {
        private static readonly LoggerService Instance = new LoggerService();
        private static readonly object FileLock = new object();

        private static readonly string LogFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evvovik", "Log", "Sidexis4", "sidiin.log");

        public static ILoggerService GetInstance()
        {
            return Instance;
        }

        public ILogger GetLogger(Type type)
        {
            return new FileLogger(type);
        }

        private class FileLogger : ILogger
        {
            private readonly Type _type;

            public FileLogger(Type type)
            {
                _type = type;
            }

            public void Info(string message)
            {
                Log("Info ", message);
            }

            public void Warn(string message)
            {
                Log("Warn ", message);
            }

            public void Error(string message)
            {
                Log("Error", message);
            }

            public void Error(string message, Exception exception)
            {
                Log("Error", message + Environment.NewLine + exception);
            }

            private void Log(string level, string message)
            {
                try
                {
                    lock (FileLock)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                        File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} [{level}] {_type.FullName}: {message}{Environment.NewLine}");
                    }
                }
                catch
                {
                }
            }
        }
    }
}

namespace OwsCore.Tools.Extensions.Configuration.Contracts
{
    public interface IIniToXmlConverter
    {
        XmlDocument Convert(string iniFilePath);
    }
}

namespace OwsCore.Tools.Extensions.Configuration
{
    /// <summary>
    /// "[Name]" becomes &lt;section name="Name"&gt; and "key=value" becomes
    /// &lt;setting name="key" value="value"/&gt; in it, all under &lt;configuration&gt;. The value is
    /// everything after the first "=". Lines outside a section and lines without a key are skipped.
    /// </summary>
    public class IniToXmlConverter : IIniToXmlConverter
    {
        public XmlDocument Convert(string iniFilePath)
        {
            var document = new XmlDocument();
            var configuration = document.CreateElement("configuration");
            document.AppendChild(configuration);
            XmlElement section = null;
            foreach (var rawLine in File.ReadAllLines(iniFilePath))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = document.CreateElement("section");
                    section.SetAttribute("name", line.Substring(1, line.Length - 2).Trim());
                    configuration.AppendChild(section);
                    continue;
                }
                var separator = line.IndexOf('=');
                if (section == null || separator <= 0 || line.StartsWith(";"))
                {
                    continue;
                }
                var setting = document.CreateElement("setting");
                setting.SetAttribute("name", line.Substring(0, separator).Trim());
                setting.SetAttribute("value", line.Substring(separator + 1).Trim());
                section.AppendChild(setting);
            }
            return document;
        }
    }
}

namespace OwsCore.Tools
{
    public static class ApplicationInfo
    {
        public static string Title
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }
    }
}

namespace OwsCore.Tools.Exceptions
{
    public class OwsInvalidArgumentException : Exception
    {
        public OwsInvalidArgumentException(string message) : base(message) { }
    }

    public class OwsInvalidOperationException : Exception
    {
        public OwsInvalidOperationException(string message) : base(message) { }
    }

    public class OwsMissingFileException : Exception
    {
        public OwsMissingFileException(string message) : base(message) { }
    }

    public class OwsMissingFolderException : Exception
    {
        public OwsMissingFolderException(string message) : base(message) { }
    }
}

namespace OwsCore.Tools.Extensions.Threading.Contracts
{
    public interface IUIDispatcherContext
    {
    }
}

namespace OwsCore.Tools.Extensions.Threading
{
    /// <summary>
    /// Runs actions on the WPF application's dispatcher.
    /// </summary>
    public class UIDispatcherContext : IUIDispatcherContext
    {
        public void Invoke(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        public void BeginInvoke(Action action)
        {
            Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}

namespace OwsCore.Tools.Extensions
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// RaisePropertyChanged(() => Name) raises PropertyChanged for "Name".
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}

namespace OwsCore.Tools.Extensions.Events.Contracts
{
    public enum OwsThreadOption
    {
        UiThread
    }

    public interface IOwsEventAggregator
    {
        TEvent GetEvent<TEvent>();
    }

    /// <summary>
    /// Publish hands the payload to every subscriber. UiThread, the only thread option, queues the
    /// handler on the WPF dispatcher. Subscribers are always held strongly.
    /// </summary>
    public abstract class OwsPubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action, OwsThreadOption threadOption)
        {
            Subscribe(action, threadOption, true);
        }

        public void Subscribe(Action<TPayload> action, OwsThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                Application.Current.Dispatcher.BeginInvoke(subscriber, payload);
            }
        }
    }
}

namespace OwsCore.Tools.Extensions.Events
{
    /// <summary>
    /// Holds one event object per event type.
    /// </summary>
    public class OwsEventAggregator : IOwsEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEvent GetEvent<TEvent>()
        {
            lock (_events)
            {
                object evt;
                if (!_events.TryGetValue(typeof(TEvent), out evt))
                {
                    evt = Activator.CreateInstance<TEvent>();
                    _events[typeof(TEvent)] = evt;
                }
                return (TEvent)evt;
            }
        }
    }
}
