using System.Collections.Generic;
using System.Linq;
using OwsCore.Business.DeviceManagement.Contracts;
using OwsCore.Tools.Extensions;
using SIDIIN.Business;

namespace SIDIIN.Presentation
{
    /// <summary>
    /// The device choice: lists the devices that suit the current order and scans on the chosen
    /// one.
    /// </summary>
    public class ExposureViewModel : NotifyPropertyChangedBase
    {
        private readonly SidiinModel _sidiinModel;

        public ExposureViewModel(SidiinModel sidiinModel)
        {
            _sidiinModel = sidiinModel;
            _sidiinModel.PropertyChanged += (sender, args) => RaisePropertyChanged(() => Devices);
        }

        /// <summary>
        /// A new list on every read, so that a binding sees the change.
        /// </summary>
        public IList<IDeviceModel> Devices
        {
            get { return _sidiinModel.ExistingDeviceModels.ToList(); }
        }

        public void ChooseDevice(IDeviceModel device)
        {
            _sidiinModel.DoScan(device);
        }
    }
}
