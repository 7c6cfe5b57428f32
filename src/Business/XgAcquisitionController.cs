/*
 * Starts a scan on a device that takes the finish callbacks directly, after moving the order
 * forward to WorkInProgress. Screen locking and scanning are left to the view conductor and the
 * device, and Stop has nothing to release.
 */
using System;
using OwsCore.Business.OrderManagement.Contracts;
using OwsCore.Tools.Order;
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Business.PatientManagement.Contracts;
using Evvovik.Sidexis.Business.Common.Contracts.Import;



namespace SIDIIN.Business
{
    internal class XgAcquisitionController : IAcquisitionController, IAppCloseOverride
    {
        private readonly IDeviceModelEx _device;
        private readonly IOrderManager _orderManager;
        private readonly IOrderModel _orderModel;
        private readonly IPatientModel _patientModel;
        private readonly FinishCallback _onFinished;
        private readonly IViewConductor _viewConductor;
        private readonly Action _closeProxyAndMinimize;

        public XgAcquisitionController(IDeviceModelEx device, IOrderManager orderManager,
            IOrderModel orderModel, IPatientModel patientModel, FinishCallback onFinished,
            IViewConductor viewConductor, Action closeProxyAndMinimize)
        {
            _device = device;
            _orderManager = orderManager;
            _orderModel = orderModel;
            _patientModel = patientModel;
            _onFinished = onFinished;
            this._viewConductor = viewConductor;
            this._closeProxyAndMinimize = closeProxyAndMinimize;
        }

        public void Start()
        {
            // Each check rereads State, so when SetOrderState updates the model, a Planned order
            // passes through Dispatched to WorkInProgress in one call.
            if (_orderModel.State == OrderState.Planned)
                _orderManager.SetOrderState(_orderModel, OrderState.Dispatched);
            if (_orderModel.State == OrderState.Dispatched)
                _orderManager.SetOrderState(_orderModel, OrderState.WorkInProgress);
            if (_orderModel.State == OrderState.WorkInProgress)
            {
                if (_device.CurrentState.State == DeviceState.Ready ||
                    _device.CurrentState.State == DeviceState.AcquisitionCompleted)
                {
                    this._viewConductor.LockScreen();
                    _device.DoScanWithCallbacks(_orderModel, _patientModel, _onFinished, (order) => { }, false);
                    return;
                }
            }
            // Reached when the order ends up in any other state, or the device is neither Ready
            // nor AcquisitionCompleted; no scan is started then.
            throw new Exception("[DoScan] Device Model Current State is not ok.");
        }

        public void Stop()
        { }

        public Action ExecuteOnClosing()
        {
            // Closing always closes and minimizes the proxy, whatever state the scan is in.
            return () => _closeProxyAndMinimize();
        }
    }
}
