// Plain stand-in for the host platform's bootstrapper configurations. Together they register the
// platform services that SIDIIN's own configuration and classes need.
using Evvovik.Sidexis.Business.Common.Acquisition;
using Evvovik.Sidexis.Business.Common.Contracts.Licensing;
using Evvovik.Sidexis.Business.Common.Licensing;
using OwsCore.Business.DeviceManagement;
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Business.MediaManagement;
using OwsCore.Business.MediaManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.Filters;
using OwsCore.Business.MediaManagement.Contracts.ImportExport;
using OwsCore.Business.MediaManagement.Filters;
using OwsCore.Business.MediaManagement.ImportExport;
using OwsCore.Business.Model.Contracts.MediaBaseDescriptor;
using OwsCore.Business.Model.MediaBaseDescriptor;
using OwsCore.Business.OrderManagement;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Business.PatientManagement;
using OwsCore.Business.PatientManagement.Contracts;
using OwsCore.Shell.Contracts;
using OwsCore.Tools.Extensions.Configuration;
using OwsCore.Tools.Extensions.Configuration.Contracts;
using OwsCore.Tools.Extensions.Container.Contracts;
using OwsCore.Tools.Extensions.Container.Extensions;
using OwsCore.Tools.Extensions.Events;
using OwsCore.Tools.Extensions.Events.Contracts;
using OwsCore.Tools.Extensions.Logging;

namespace OwsCore.Common.Registration.BootstrapperConfigurations
{
    /// <summary>
    /// The host runs ConfigureContainer on every configuration, then
    /// ConfigureRegionAdapterMappings, then InitializeComponents.
    /// </summary>
    public interface IOwsBootstrapperConfiguration
    {
        void ConfigureContainer(IOwsContainer container);
        void ConfigureRegionAdapterMappings(IOwsContainer container, IOwsRegionAdapterMappings mappings);
        void InitializeComponents(IOwsContainer container);
    }

    public abstract class OwsBootstrapperConfigurationBase : IOwsBootstrapperConfiguration
    {
        public abstract void ConfigureContainer(IOwsContainer container);

        public virtual void ConfigureRegionAdapterMappings(IOwsContainer container, IOwsRegionAdapterMappings mappings)
        {
        }

        public virtual void InitializeComponents(IOwsContainer container)
        {
        }
    }

    public class BootstrapperEssentialConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
            container.Fluent(c => c.RegisterSingletonInstance(LoggerService.GetInstance()));
            container.RegisterSingletonInstance<IOwsEventAggregator, OwsEventAggregator>();
            container.Register<IIniToXmlConverter, IniToXmlConverter>();
        }
    }

    public class BootstrapperRestClientConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
            container.Register<IMediaBaseDescriptorManager, MediaBaseDescriptorManager>();
            container.Register<IMediaSummaryGateway, MediaManager>();
        }
    }

    public class BootstrapperClientRoleConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
            container.RegisterSingletonInstance<IPatientManager, PatientManager>();
            container.RegisterSingletonInstance<IOrderManager, OrderManager>();
        }
    }

    public class BootstrapperApiConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
            container.Register<IMediaManager, MediaManager>();
            container.Register<IImporterExporterLocator, ImporterExporterLocator>();
            container.Register<IFilterLocator, FilterLocator>();
            container.Register<IDeviceManager, DeviceManager>();
        }
    }

    /// <summary>
    /// The stand-in has no initialization services to register.
    /// </summary>
    public class BootstrapperInitializationServiceConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
        }
    }

    /// <summary>
    /// The host suite's services: its licence service and the device integration, which is
    /// created at startup so that it answers the first device query.
    /// </summary>
    public class BootstrapperSironaConfiguration : OwsBootstrapperConfigurationBase
    {
        public override void ConfigureContainer(IOwsContainer container)
        {
            container.Register<ILicenseService, LicenseService>();
            container.RegisterSingletonInstance<DirectDentalDeviceIntegration>();
        }

        public override void InitializeComponents(IOwsContainer container)
        {
            container.Resolve<DirectDentalDeviceIntegration>();
        }
    }
}
