/*
 * Code-behind that builds the XAML-defined view and passes a clicked device button's device on to
 * its view model.
 */
using System.Windows;
using System.Windows.Controls;
using OwsCore.Business.DeviceManagement.Contracts;

namespace SIDIIN.Presentation
{
    public partial class ExposureView : UserControl
    {
        public ExposureView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button's DataContext must be the device and the view's DataContext must be the
        /// ExposureViewModel, or the casts fail.
        /// </summary>
        private void OnDeviceClick(object sender, RoutedEventArgs e)
        {
            ((ExposureViewModel)DataContext).ChooseDevice((IDeviceModel)((Button)sender).DataContext);
        }
    }
}
