/*
 * Runs one acquisition on a device that supplies its own view, and hands the media imported for
 * the current order to the finish callback. Start creates the device's acquisition context, shows
 * its view inside a wrapper that also offers a Back command, watches the device's property changes
 * and starts the scan. While the device reports Acquiring, an import-finished registration is
 * held. When an import brings media whose order Guid matches this order, the view is cleared, each
 * media tree is loaded and the list goes to the callback. Stop, Back and the closing action
 * release the context, the device subscription and the registration.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.MediaBase;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Business.PatientManagement.Contracts;
using Evvovik.Sidexis.Business.Common.Contracts.Import;
using SIDIIN.Presentation;
using IDeviceModel = OwsCore.Business.DeviceManagement.Contracts.IDeviceModel;


namespace SIDIIN.Business
{
    internal class Eo2AcquisitionController : IAcquisitionController, IAppCloseOverride
    {
        private readonly IImportFinishedRegistrar _importFinishedRegistrar;
        private readonly IMediaSummaryGateway _mediaSummaryGateway;
        private readonly IMediaManager _mediaManager;
        private readonly IDeviceModel _device;
        private readonly IOrderModel _orderModel;
        private readonly IPatientModel _patientModel;
        private readonly IViewConductor _viewConductor;
        private readonly FinishCallback _onFinished;
        /// <summary>
        /// A value above 1 enables Back and makes closing go Back instead of closing the proxy.
        /// </summary>
        private readonly int _numberOfDevices;
        private readonly Action _closeProxyAndMinimize;
        private readonly Action _backRequest;

        private readonly CustomDeviceViewDisplay _viewWrapper;
        private IDisposable _importFinishedHandle;
        private AcquisitionContext _currentAcquisitionContext;

        public Eo2AcquisitionController(IImportFinishedRegistrar importFinishedRegistrar,
            IMediaSummaryGateway mediaSummaryGateway,
            IMediaManager mediaManager, IDeviceModel device, IOrderModel orderModel, IPatientModel patientModel,
            IViewConductor viewConductor, FinishCallback onFinished, int numberOfDevices, Action closeProxyAndMinimize,
            Action backRequest)
        {
            this._importFinishedRegistrar = importFinishedRegistrar;
            this._mediaSummaryGateway = mediaSummaryGateway;
            this._mediaManager = mediaManager;
            this._device = device;
            this._orderModel = orderModel;
            this._patientModel = patientModel;
            this._viewConductor = viewConductor;
            this._onFinished = onFinished;
            this._numberOfDevices = numberOfDevices;
            this._closeProxyAndMinimize = closeProxyAndMinimize;
            this._backRequest = backRequest;
            // The wrapper gets Back and CanGoBack as delegates, so its command calls back into
            // this controller and asks it whether Back is enabled.
            _viewWrapper = new CustomDeviceViewDisplay(device.Name, Back, CanGoBack);
        }

        private bool CanGoBack()
        {
            // Example: with two devices and the device Ready, Back is allowed; with one device it
            // is refused whatever the state.
            return _device.CurrentState.State == DeviceState.Ready && _numberOfDevices > 1;
        }

        public void Start()
        {
            // The cast throws InvalidCastException if the device does not implement
            // IDeviceModelWithView, because the context and its view come from the device.
            _currentAcquisitionContext = ((IDeviceModelWithView)_device).CreateContext(_orderModel, _patientModel);
            _viewWrapper.SetView(_currentAcquisitionContext.View);
            _viewConductor.ShowViewFor(_viewWrapper);
            // Subscribing before DoScan lets state changes raised once the scan starts reach the
            // handler, which creates the import registration on Acquiring.
            _device.PropertyChanged += DeviceModelOnPropertyChanged;
            _currentAcquisitionContext.DoScan();
        }

        /// <summary>
        /// Also runs before Start, when no context exists. Removing a handler that was never added
        /// has no effect. An import registration that still exists is disposed.
        /// </summary>
        public void Stop()
        {
            if (_currentAcquisitionContext != null)
                _currentAcquisitionContext.Dispose();
            _device.PropertyChanged -= DeviceModelOnPropertyChanged;
            _importFinishedHandle?.Dispose();
            _importFinishedHandle = null;
        }

        private void Back()
        {
            if (CanGoBack())
            {
                // Stop runs first, so the context, subscription and registration are released
                // before the back request hands control elsewhere.
                Stop();
                _backRequest();
            }
        }

        /// <summary>
        /// The import registration exists exactly while the device is Acquiring: it is created on
        /// entering that state and disposed on leaving it or on Stop. Any property change also
        /// re-evaluates whether Back is enabled.
        /// </summary>
        private void DeviceModelOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            _viewWrapper.InvalidateBackCommand();

            if (_importFinishedHandle == null && _device.CurrentState.State == DeviceState.Acquiring)
            {
                _importFinishedHandle = _importFinishedRegistrar.RegisterForImportFinished(ImportFinished,RegistrationOrder.First);
            }
            else if (_importFinishedHandle != null && _device.CurrentState.State != DeviceState.Acquiring)
            {
                _importFinishedHandle.Dispose();
                _importFinishedHandle = null;
            }
        }

        private void ImportFinished(ImportInfo importFinishedInfo)
        {
            // Keeps only summaries whose order Guid equals this order's, and drops those with a
            // null order Guid. Example: three imported items, for this order, for another order
            // and for no order, leave one.
            var newMediaSummaries = _mediaSummaryGateway.GetSummarySet(importFinishedInfo.ImportedMedia).Summaries.Where(it =>
            {
                var guid = it.OrderGuid;
                return guid != null && guid == _orderModel.Guid;
            }).ToList();

            // An import that matches no media of this order changes nothing: the subscription and
            // registration stay active for a later matching import.
            if (newMediaSummaries.Count == 0)
                return;

            // Invoke runs on the wrapper's dispatcher thread and waits for it, so the device view
            // is replaced by an empty control before media loading starts.
            _viewWrapper.Dispatcher.Invoke(() => _viewWrapper.SetView(new Control()));

            // Each entry pairs the media tree loaded for a summary with that summary's Guid, in
            // summary order.
            var newMediaBaseDtos = newMediaSummaries.Select(it => Tuple.Create(_mediaManager.LoadTree(_mediaManager.GetMediaModel<IMediaBaseModel>(it.Guid)),
                it.Guid)).ToList();

            // Unsubscribing before the callback stops later device state changes from registering
            // for imports again; the registration itself is left for Stop to dispose.
            _device.PropertyChanged -= DeviceModelOnPropertyChanged;
            _onFinished(newMediaBaseDtos, null);
        }

        public Action ExecuteOnClosing()
        {
            return () =>
            {
                // With more than one device, closing acts like Back, which does nothing unless the
                // device is Ready; with a single device the proxy is closed and minimized.
                if (_numberOfDevices > 1)
                    Back();
                else
                    _closeProxyAndMinimize();
            };
        }
    }
}
