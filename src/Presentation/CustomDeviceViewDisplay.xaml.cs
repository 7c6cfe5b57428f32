using System;
using System.Windows;
using System.Windows.Controls;

namespace SIDIIN.Presentation
{
    /// <summary>
    /// Shows a device's own acquisition view, titled with the device's name, and a Back button
    /// that is enabled while going back is possible.
    /// </summary>
    public partial class CustomDeviceViewDisplay : UserControl, IViewWithTitle
    {
        private readonly Action _back;
        private readonly Func<bool> _canGoBack;

        public CustomDeviceViewDisplay(string deviceName, Action back, Func<bool> canGoBack)
        {
            Title = deviceName;
            _back = back;
            _canGoBack = canGoBack;
            InitializeComponent();
            BackButton.IsEnabled = _canGoBack();
        }

        public string Title { get; private set; }

        public void SetView(object view)
        {
            DeviceViewHost.Content = view;
        }

        /// <summary>
        /// May be called from any thread; the button is updated on its own.
        /// </summary>
        public void InvalidateBackCommand()
        {
            Dispatcher.BeginInvoke(new Action(() => BackButton.IsEnabled = _canGoBack()));
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            _back();
        }
    }
}
