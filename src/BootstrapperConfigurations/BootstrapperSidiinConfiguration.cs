/*
 * Fills the dependency container for this application, then prepares a few objects and the UI
 * region mappings. The configuration, model and info types, the main window, media saving, the
 * HIPAA configuration model and the legacy plugin registrar get real implementations, while most
 * shell, workflow, export and traybar contracts are bound to dummy classes. The two later
 * overrides resolve from the container, so they depend on the registrations made in
 * ConfigureContainer. InitializeComponents builds two objects eagerly, and
 * ConfigureRegionAdapterMappings links WPF control types to region adapters.
 */
using System.Windows;
using OwsCore;
using OwsCore.Business.MediaManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.Filters;
using OwsCore.Business.MediaManagement.Contracts.MediaFrame;
using OwsCore.Business.PatientManagement.Contracts;
using OwsCore.Common.Registration.BootstrapperConfigurations;
using OwsCore.Presentation.Shell.Contracts;
using OwsCore.Shell;
using OwsCore.Shell.Contracts;
using OwsCore.Shell.Contracts.Dialog;
using OwsCore.Shell.Contracts.Layout;
using OwsCore.Shell.Contracts.UserInput;
using OwsCore.Shell.Layout;
using OwsCore.Shell.Widgets.Contracts;
using OwsCore.Shell.Widgets.Contracts.ButtonWidget;
using OwsCore.Tools.Extensions.Container.Contracts;
using OwsCore.Tools.Extensions.Threading;
using OwsCore.Tools.Extensions.Threading.Contracts;
using SIDIIN.Business;
using SIDIIN.Dummies;
using SIDIIN.License;
using Evvovik.Business.Import;
using Evvovik.Presentation.Export.RasterImageExport.Contracts;
using Evvovik.Sidexis.Business.Common.Configuration.LegacyVoidPlugins;
using Evvovik.Sidexis.Business.Common.Configuration.PatientManagement;
using Evvovik.Sidexis.Business.Common.Contracts.Configuration.PatientManagement;
using Evvovik.Sidexis.Business.Common.Contracts.Configuration.LegacyVoidPlugins;
using Evvovik.Sidexis.Business.Common.Contracts.Export;
using Evvovik.Sidexis.Business.Common.Contracts.Import;
using Evvovik.Sidexis.Business.Common.Contracts.MediaFrame;
using Evvovik.Sidexis.Business.Common.Contracts.MediaManagement;
using Evvovik.Sidexis.Business.Common.Contracts.Reporting;
using Evvovik.Sidexis.Business.Common.Contracts.Settings;
using Evvovik.Sidexis.Business.Common.Contracts.Traybar;
using Evvovik.Sidexis.Business.Common.Contracts.Workflow;
using Evvovik.Sidexis.Business.Common.Media;
using Evvovik.Sidexis.Presentation.Common.Contracts.Traybar;
using OwsCore.Tools.Extensions.Container.Extensions;
using OwsCore.Tools.Extensions.Container;

namespace SIDIIN.BootstrapperConfigurations
{
    internal class BootstrapperSidiinConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
            container.Register<IUIDispatcherContext, UIDispatcherContext>();
            // One shared SidiinInfo is used, so every SidiinConfig the container builds reads the
            // input file path from the same object.
            container.RegisterSingletonInstance<SidiinInfo>();
            container.Register<SidiinConfig>();
            container.Register<SidiinOutput>();
            container.Register<IRegNoLicenseController, RegNoLicenseController>();
            container.RegisterSingletonInstance<SidiinModel>();
            // The registered instance is whatever Application.Current holds when this runs, so the
            // WPF Application object must already exist by then.
            container.Fluent(c => c.RegisterSingletonInstance(Application.Current).SetRole<Application>());
            container.Fluent(c => c.RegisterType<WpfAppClosable>().Singleton().SetRole<IPatientClosable>());
            container.RegisterSingletonInstance<IViewRegistry, ViewRegistry>();
            container.RegisterSingletonInstance<IRegionMappingManager, RegionMappingManager>();
            container.RegisterSingletonInstance<IDockHostAdapter, DockHostAdapter>();
            container.RegisterSingletonInstance<IWorkflowManager, WorkflowManagerDummy>();
            container.Register<ICommandWidgetVisualizationInfoFactory, CommandWidgetVisualizationInfoFactoryDummy>();
            container.Register<IWidgetCatalogRegistration, WidgetCatalogRegistrationDummy>();
            container.RegisterSingletonInstance<IPrintWorkflow, PrintWorkflowDummy>();
            container.RegisterSingletonInstance<IHipaaConfiguration, HipaaConfigDummy>();
            container.RegisterSingletonInstance<IProgressOverlayView, ProgressOverlayViewDummy>();
            container.RegisterSingletonInstance<IImageRepoCacheController, ImageRepoCacheControllerDummy>();
            container.RegisterSingletonInstance<IOwsFilterFactory<IOwsDataFilterPlugin>, OwsFilterFactoryDummy>();
            container.RegisterSingletonInstance<IMediaSaver, MediaSaver>();
            container.Register<IDialogService, DialogServiceDummy>();
            container.Register<IUserInputController, UserInputControllerDummy>();
            container.Register<IMediaFrameFactory, MediaFrameFactoryDummy>();
            container.Register<ISidexisMediaFrameFactory, SidexisMediaFrameFactoryDummy>();
            container.Register<OwsCore.Business.MediaManagement.Contracts.Viewset.IViewsetRepository, ViewsetRepositoryDummy>();
            container.Register<IExportPluginsFactory, ExportPluginsFactoryDummy>();
            container.Register<IRasterImageExportConfigModel, RasterImageExportConfigModelDummy>();
            container.Register<IMediaDisplayer, MediaDisplayerDummy>();
            container.Register<ISettingsExplorerController, SettingsExplorerControllerDummy>();
            container.Fluent(c => c.RegisterType<ImportNotificationHandler>().SetRole<IImportFinishedRegistrar>().Singleton());
            // MainWindow is one singleton that serves both IShell and IViewConductor, so view
            // switching and shell requests reach the same window object.
            container.Fluent(c => c.RegisterType<MainWindow>().SetRole<IShell>().SetRole<IViewConductor>().Singleton());
            // One HipaaConfigurationModel serves both the reading and the writing role, so values
            // written through one role are seen through the other.
            container.Fluent(c => c.RegisterType<HipaaConfigurationModel>().SetRole<IHipaaConfigurationGateway>().SetRole<IHipaaConfigurationWriter>().Singleton());
            container.Fluent(c => c.RegisterType<WpfAppClosable>().SetRole<IPatientClosable>().SetRole<IAppClosable>().Singleton());
            container.Register<ICommandTraybarItemModel, CommandTraybarItemModelDummy>();
            container.Register<ICommandTraybarItemView, CommandTraybarItemViewDummy>();
            container.Register<ICommandTraybarItemViewModel, CommandTraybarItemViewModelDummy>();
            container.RegisterSingletonInstance<ILegacyVoidPluginRegistrar, LegacyVoidPluginRegistrar>();
        }

        /// <summary>
        /// Resolving these types here forces them to be built during start-up instead of on first
        /// request; both are registered as singletons, so these are the same instances that are
        /// injected later.
        /// </summary>
        public override void InitializeComponents(IOwsContainer container)
        {
            container.Resolve<WpfAppClosable>();
            container.Resolve<ImportNotificationHandler>();
        }

        public override void ConfigureRegionAdapterMappings(IOwsContainer container, IOwsRegionAdapterMappings mappings)
        {
            // The adapter is resolved through its interface so that the mapping uses the singleton
            // registered for IDockHostAdapter.
            IDockHostAdapter dockHostAdapter = container.Resolve<IDockHostAdapter>();
            mappings.RegisterMapping(typeof(OwsCore.Shell.Docking.DockHost), dockHostAdapter.ToRegionAdapter());
            mappings.RegisterMapping(typeof(System.Windows.Controls.ContentControl), container.Resolve<OwsContentControlRegionAdapter>().ToRegionAdapter());
            mappings.RegisterMapping(typeof(System.Windows.Controls.ItemsControl), container.Resolve<OwsItemsControlRegionAdapter>().ToRegionAdapter());
            // Selector is a subclass of ItemsControl in WPF, so Selector-based controls get their
            // own adapter mapping alongside the general ItemsControl one.
            mappings.RegisterMapping(typeof(System.Windows.Controls.Primitives.Selector), container.Resolve<OwsSelectorRegionAdapter>().ToRegionAdapter());
        }
    }
}
