// Plain stand-in for the host suite's (Evvovik.*) business contracts, including its licence
// service, which stands for a licence server and so always refuses.
using System;
using System.Collections.Generic;
using Evvovik.Sidexis.Business.Common.Contracts.Configuration.LegacyVoidPlugins;
using Evvovik.Sidexis.Business.Common.Contracts.Configuration.PatientManagement;
using Evvovik.Sidexis.Business.Common.Contracts.Import;
using Evvovik.Sidexis.Business.Common.Contracts.Licensing;
using Evvovik.Sidexis.Business.Common.Contracts.MediaManagement;

namespace Evvovik.Sidexis.Business.Common.Contracts.Import
{
    public enum RegistrationOrder
    {
        First
    }

    public class ImportInfo
    {
        public IEnumerable<Guid> ImportedMedia { get; set; }
    }

    public interface IImportFinishedRegistrar
    {
        IDisposable RegisterForImportFinished(Action<ImportInfo> onImportFinished, RegistrationOrder order);
    }
}

namespace Evvovik.Business.Import
{
    /// <summary>
    /// Keeps the handlers registered for finished imports until their handle is disposed.
    /// </summary>
    public class ImportNotificationHandler : IImportFinishedRegistrar
    {
        private readonly List<Action<ImportInfo>> _handlers = new List<Action<ImportInfo>>();

        public IDisposable RegisterForImportFinished(Action<ImportInfo> onImportFinished, RegistrationOrder order)
        {
            lock (_handlers)
            {
                _handlers.Insert(order == RegistrationOrder.First ? 0 : _handlers.Count, onImportFinished);
            }
            return new Registration(() =>
            {
                lock (_handlers)
                {
                    _handlers.Remove(onImportFinished);
                }
            });
        }

        /// <summary>
        /// Calls the registered handlers, in their order, with the info of a finished import.
        /// </summary>
        public void NotifyImportFinished(ImportInfo importInfo)
        {
            Action<ImportInfo>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler(importInfo);
            }
        }

        private class Registration : IDisposable
        {
            private readonly Action _unregister;

            public Registration(Action unregister)
            {
                _unregister = unregister;
            }

            public void Dispose()
            {
                _unregister();
            }
        }
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Licensing
{
    public interface ILicenseService
    {
        bool IsClientKeyValid(string clientName, string clientCode);
    }
}

namespace Evvovik.Sidexis.Business.Common.Licensing
{
    /// <summary>
    /// Stands for the licence server, which can't be had: it refuses every client key.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        public bool IsClientKeyValid(string clientName, string clientCode)
        {
            return false;
        }
    }
}

namespace Evvovik.Presentation.Export.RasterImageExport.Contracts
{
    public interface IRasterImageExportConfigModel
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Configuration.LegacyVoidPlugins
{
    public interface ILegacyVoidPluginRegistrar
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Configuration.LegacyVoidPlugins
{
    public class LegacyVoidPluginRegistrar : ILegacyVoidPluginRegistrar
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Configuration.PatientManagement
{
    public interface IHipaaConfiguration
    {
    }

    public interface IHipaaConfigurationGateway
    {
    }

    public interface IHipaaConfigurationWriter
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Configuration.PatientManagement
{
    public class HipaaConfigurationModel : IHipaaConfigurationGateway, IHipaaConfigurationWriter
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Export
{
    public interface IExportPluginsFactory
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.MediaFrame
{
    public interface ISidexisMediaFrameFactory
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.MediaManagement
{
    public interface IImageRepoCacheController
    {
    }

    public interface IMediaSaver
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Media
{
    public class MediaSaver : IMediaSaver
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Reporting
{
    public interface IPrintWorkflow
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Settings
{
    public interface ISettingsExplorerController
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Traybar
{
    public interface ICommandTraybarItemModel
    {
    }
}

namespace Evvovik.Sidexis.Presentation.Common.Contracts.Traybar
{
    public interface ICommandTraybarItemView
    {
    }

    public interface ICommandTraybarItemViewModel
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Workflow
{
    public interface IWorkflowStep
    {
    }

    public interface IWorkflowStep<TPayload>
    {
    }

    public interface IWorkflowManager
    {
    }

    public class ActiveWorkflowChangedEvent
    {
    }
}
