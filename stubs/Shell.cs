// Plain stand-in for the host platform's shell: region adapters, layout and the contracts that
// the bootstrapper registers.
using System;
using System.Collections.Generic;
using OwsCore.Shell.Contracts;
using OwsCore.Shell.Contracts.Layout;

namespace OwsCore.Shell.Contracts
{
    public interface IShell
    {
    }

    public interface IAppClosable
    {
    }

    public interface IViewRegistry
    {
    }

    public interface IRegionMappingManager
    {
    }

    public interface IOwsRegionAdapterMappings
    {
        void RegisterMapping(Type controlType, object regionAdapter);
    }
}

namespace OwsCore.Shell.Contracts.Dialog
{
    public interface IDialogService
    {
    }
}

namespace OwsCore.Shell.Contracts.Layout
{
    public interface IDockHostAdapter
    {
        object ToRegionAdapter();
    }
}

namespace OwsCore.Shell.Contracts.UserInput
{
    public interface IUserInputController
    {
    }
}

namespace OwsCore.Presentation.Shell.Contracts
{
    public interface IProgressOverlayView
    {
    }
}

namespace OwsCore.Shell.Widgets.Contracts
{
    public interface IWidgetModel
    {
    }

    public interface IRegistrationCategory
    {
    }

    public interface IWidgetCatalogRegistration
    {
    }

    public enum WidgetCategories
    {
    }
}

namespace OwsCore.Shell.Widgets.Contracts.ButtonWidget
{
    public interface ICommandWidgetVisualizationInfoFactory
    {
    }
}

namespace OwsCore.Shell.Docking
{
    public class DockHost
    {
    }
}

namespace OwsCore.Shell.Layout
{
    public class DockHostAdapter : IDockHostAdapter
    {
        public object ToRegionAdapter()
        {
            return this;
        }
    }
}

namespace OwsCore.Shell
{
    /// <summary>
    /// Records which region adapter serves which control type.
    /// </summary>
    public class OwsRegionAdapterMappings : IOwsRegionAdapterMappings
    {
        private readonly Dictionary<Type, object> _mappings = new Dictionary<Type, object>();

        public void RegisterMapping(Type controlType, object regionAdapter)
        {
            _mappings[controlType] = regionAdapter;
        }
    }

    public class OwsContentControlRegionAdapter
    {
        public object ToRegionAdapter()
        {
            return this;
        }
    }

    public class OwsItemsControlRegionAdapter
    {
        public object ToRegionAdapter()
        {
            return this;
        }
    }

    public class OwsSelectorRegionAdapter
    {
        public object ToRegionAdapter()
        {
            return this;
        }
    }

    public class ViewRegistry : IViewRegistry
    {
    }

    public class RegionMappingManager : IRegionMappingManager
    {
    }

    public class WpfAppClosable : OwsCore.Business.PatientManagement.Contracts.IPatientClosable, IAppClosable
    {
    }
}
