// Plain stand-in for the host platform's device management. Devices are hardware: the device
// manager finds none, and the device integration answers every query with the devices-available
// event.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Evvovik.Sidexis.Business.Common.Contracts.Events.AcquisitionEvents;
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.MediaBase;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Business.PatientManagement.Contracts;
using OwsCore.Tools.Extensions.Events.Contracts;

namespace OwsCore.Business.DeviceManagement.Contracts
{
    public enum DeviceState
    {
        Ready,
        Acquiring,
        AcquisitionCompleted
    }

    public interface IDeviceStateInfo
    {
        DeviceState State { get; }
    }

    public delegate void FinishCallback(IList<Tuple<IMediaBaseModel, Guid>> media, string proposedWorkspaceType);

    public interface IDeviceModel : INotifyPropertyChanged
    {
        string Name { get; }
        bool IsXRayDevice { get; }
        IDeviceStateInfo CurrentState { get; }
        bool CheckAvailability(IOrderModel order);
    }

    public interface IDeviceModelEx : IDeviceModel
    {
        void DoScanWithCallbacks(IOrderModel order, IPatientModel patient, FinishCallback onFinished, Action<IOrderModel> onOrderFinished, bool showDialogs);
    }

    public interface IDeviceModelWithView
    {
        AcquisitionContext CreateContext(IOrderModel order, IPatientModel patient);
    }

    /// <summary>
    /// One acquisition on a device that brings its own view.
    /// </summary>
    public abstract class AcquisitionContext : IDisposable
    {
        public abstract object View { get; }
        public abstract void DoScan();
        public abstract void Dispose();
    }

    public interface IDeviceManager
    {
        IEnumerable<IDeviceModel> ExistingDeviceModels { get; }
    }
}

namespace OwsCore.Business.DeviceManagement
{
    public class DeviceManager : IDeviceManager
    {
        public IEnumerable<IDeviceModel> ExistingDeviceModels
        {
            get { return Enumerable.Empty<IDeviceModel>(); }
        }
    }
}

namespace Evvovik.Sidexis.Business.Common.Contracts.Events.AcquisitionEvents
{
    /// <summary>
    /// Published once the devices for a request are known; the payload is the classic take type.
    /// </summary>
    public class DirectDentalDevicesAvailableEvent : OwsPubSubEvent<object>
    {
    }

    /// <summary>
    /// Asks the device integration for the devices for a classic take type.
    /// </summary>
    public class DirectDentalIntegrateAvailableDevicesEvent : OwsPubSubEvent<string>
    {
    }
}

namespace Evvovik.Sidexis.Business.Common.Acquisition
{
    /// <summary>
    /// Integrates the devices the device manager knows for each request, then reports that they
    /// are available.
    /// </summary>
    public class DirectDentalDeviceIntegration
    {
        private readonly IOwsEventAggregator _eventAggregator;

        public DirectDentalDeviceIntegration(IOwsEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<DirectDentalIntegrateAvailableDevicesEvent>().Subscribe(OnIntegrateAvailableDevices, OwsThreadOption.UiThread);
        }

        private void OnIntegrateAvailableDevices(string classicTakeType)
        {
            _eventAggregator.GetEvent<DirectDentalDevicesAvailableEvent>().Publish(classicTakeType);
        }
    }
}
