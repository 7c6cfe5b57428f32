// Plain stand-in for the host platform's device management. Devices are hardware: the device
// manager knows two plain stand-in devices, an X-ray sensor and a volume unit with its own view,
// and the device integration answers every query with the devices-available event.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Evvovik.Business.Import;
using Evvovik.Sidexis.Business.Common.Contracts.Events.AcquisitionEvents;
using Evvovik.Sidexis.Business.Common.Contracts.Import;
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Business.MediaManagement;
using OwsCore.Business.MediaManagement.Contracts.MediaBase;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Business.PatientManagement.Contracts;
using OwsCore.Tools.Extensions.Events.Contracts;
using OwsCore.Tools.Extensions.Media;
using OwsCore.Tools.Extensions.Threading;
using OwsCore.Tools.Order;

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
    /// <summary>
    /// Knows the two stand-in devices: the same two objects for as long as the manager lives, so
    /// their state lasts between requests.
    /// </summary>
    public class DeviceManager : IDeviceManager
    {
        private readonly IDeviceModel[] _deviceModels;

        public DeviceManager(IOrderManager orderManager, MediaManager mediaManager, ImportNotificationHandler importNotificationHandler)
        {
            _deviceModels = new IDeviceModel[] { new StandInSensor(), new StandInVolumeUnit(orderManager, mediaManager, importNotificationHandler) };
        }

        public IEnumerable<IDeviceModel> ExistingDeviceModels
        {
            get { return _deviceModels; }
        }
    }

    /// <summary>
    /// Plain stand-in device: a name, and a state that starts Ready and raises PropertyChanged on
    /// each change.
    /// </summary>
    public abstract class StandInDevice : IDeviceModel
    {
        protected StandInDevice(string name)
        {
            Name = name;
            CurrentState = new StateInfo(DeviceState.Ready);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public bool IsXRayDevice
        {
            get { return true; }
        }

        public IDeviceStateInfo CurrentState { get; private set; }

        public abstract bool CheckAvailability(IOrderModel order);

        protected void SetState(DeviceState state)
        {
            CurrentState = new StateInfo(state);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentState)));
        }

        private class StateInfo : IDeviceStateInfo
        {
            public StateInfo(DeviceState state)
            {
                State = state;
            }

            public DeviceState State { get; private set; }
        }
    }

    /// <summary>
    /// Plain stand-in for an X-ray sensor. It takes single teeth, and for each scan acquires a
    /// small blank Gray16 image, which it hands over in a later dispatcher turn, like a device
    /// that answers after the exposure.
    /// </summary>
    public class StandInSensor : StandInDevice, IDeviceModelEx
    {
        private const int ImageSize = 64;

        public StandInSensor() : base("Stand-in X-ray sensor")
        {
        }

        public override bool CheckAvailability(IOrderModel order)
        {
            return ClassicTakeTypeHelper.IsToothType(ClassicTakeTypeHelper.GetType(order.OrderMediaType.ClassicTakeType));
        }

        public void DoScanWithCallbacks(IOrderModel order, IPatientModel patient, FinishCallback onFinished, Action<IOrderModel> onOrderFinished, bool showDialogs)
        {
            var image = new BlankRasterImageModel(order.OrderMediaType, ImageSize, ImageSize);
            new UIDispatcherContext().BeginInvoke(() => onFinished(new List<Tuple<IMediaBaseModel, Guid>> { Tuple.Create<IMediaBaseModel, Guid>(image, image.Guid) }, null));
        }
    }

    /// <summary>
    /// Plain stand-in for a volume unit with its own view, for any take type. The view's Acquire
    /// stores a volume for the order and reports it as imported; its Finish order moves the order
    /// to Processing and, in a later dispatcher turn, to Finished.
    /// </summary>
    public class StandInVolumeUnit : StandInDevice, IDeviceModelWithView
    {
        private readonly IOrderManager _orderManager;
        private readonly MediaManager _mediaManager;
        private readonly ImportNotificationHandler _importNotificationHandler;

        public StandInVolumeUnit(IOrderManager orderManager, MediaManager mediaManager, ImportNotificationHandler importNotificationHandler)
            : base("Stand-in volume unit")
        {
            _orderManager = orderManager;
            _mediaManager = mediaManager;
            _importNotificationHandler = importNotificationHandler;
        }

        public override bool CheckAvailability(IOrderModel order)
        {
            return !string.IsNullOrEmpty(order.OrderMediaType.ClassicTakeType);
        }

        public AcquisitionContext CreateContext(IOrderModel order, IPatientModel patient)
        {
            return new Context(this, order);
        }

        private void Acquire(IOrderModel order)
        {
            SetState(DeviceState.Acquiring);
            var volume = new VolumeMediaModel(order.OrderMediaType);
            _mediaManager.Store(volume, order.Guid);
            _importNotificationHandler.NotifyImportFinished(new ImportInfo { ImportedMedia = new[] { volume.Guid } });
            SetState(DeviceState.Ready);
        }

        private void FinishOrder(IOrderModel order)
        {
            _orderManager.SetOrderState(order, OrderState.Processing);
            new UIDispatcherContext().BeginInvoke(() => _orderManager.SetOrderState(order, OrderState.Finished));
        }

        /// <summary>
        /// The view is a plain panel with the two buttons.
        /// </summary>
        private class Context : AcquisitionContext
        {
            private readonly StackPanel _view = new StackPanel();

            public Context(StandInVolumeUnit volumeUnit, IOrderModel order)
            {
                AddButton("Acquire", () => volumeUnit.Acquire(order));
                AddButton("Finish order", () => volumeUnit.FinishOrder(order));
            }

            public override object View
            {
                get { return _view; }
            }

            public override void DoScan()
            {
            }

            public override void Dispose()
            {
            }

            private void AddButton(string text, Action onClick)
            {
                var button = new Button { Content = text, Margin = new Thickness(12, 12, 12, 0), Padding = new Thickness(8) };
                button.Click += (sender, args) => onClick();
                _view.Children.Add(button);
            }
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
