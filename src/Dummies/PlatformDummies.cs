/*
 * Gives each listed platform service interface a class with an empty body and no state. A
 * registration can then map that interface to a concrete type that the container can build without
 * arguments.
 */
using Evvovik.Presentation.Export.RasterImageExport.Contracts;
using Evvovik.Sidexis.Business.Common.Contracts.Export;
using Evvovik.Sidexis.Business.Common.Contracts.MediaManagement;
using Evvovik.Sidexis.Business.Common.Contracts.Settings;
using OwsCore.Business.MediaManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.Filters;
using OwsCore.Business.MediaManagement.Contracts.MediaFrame;
using OwsCore.Presentation.Shell.Contracts;
using OwsCore.Shell.Contracts.Dialog;
using OwsCore.Shell.Widgets.Contracts.ButtonWidget;

namespace SIDIIN.Dummies
{
    // Platform services that SIDIIN registers but never uses; each one does nothing.

    public class CommandWidgetVisualizationInfoFactoryDummy : ICommandWidgetVisualizationInfoFactory
    {
    }

    public class ProgressOverlayViewDummy : IProgressOverlayView
    {
    }

    public class ImageRepoCacheControllerDummy : IImageRepoCacheController
    {
    }

    /// <summary>
    /// This dummy implements only the IOwsDataFilterPlugin closing of the generic factory
    /// interface. It serves no other type argument.
    /// </summary>
    public class OwsFilterFactoryDummy : IOwsFilterFactory<IOwsDataFilterPlugin>
    {
    }

    public class DialogServiceDummy : IDialogService
    {
    }

    public class MediaFrameFactoryDummy : IMediaFrameFactory
    {
    }

    public class ExportPluginsFactoryDummy : IExportPluginsFactory
    {
    }

    public class RasterImageExportConfigModelDummy : IRasterImageExportConfigModel
    {
    }

    public class MediaDisplayerDummy : IMediaDisplayer
    {
    }

    public class SettingsExplorerControllerDummy : ISettingsExplorerController
    {
    }
}
