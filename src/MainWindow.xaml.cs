using System.Windows;
using OwsCore.Shell.Contracts;
using OwsCore.Tools;
using OwsCore.Tools.Extensions.Container.Contracts;

namespace SIDIIN
{
    /// <summary>
    /// The shell: shows one view at a time. A view model is shown through its DataTemplate.
    /// </summary>
    public partial class MainWindow : Window, IShell, IViewConductor
    {
        private readonly IOwsContainer _container;

        public MainWindow(IOwsContainer container)
        {
            _container = container;
            InitializeComponent();
        }

        public void ShowViewForModelType<TViewModel>()
        {
            ShowViewFor(_container.Resolve<TViewModel>());
        }

        /// <summary>
        /// Also shows the window again, which SidiinModel hides between requests, and ends a lock.
        /// </summary>
        public void ShowViewFor(object view)
        {
            ViewHost.Content = view;
            var viewWithTitle = view as IViewWithTitle;
            Title = viewWithTitle != null ? viewWithTitle.Title : ApplicationInfo.Title;
            IsEnabled = true;
            Show();
        }

        /// <summary>
        /// Locks input while a scan runs, until the next view is shown.
        /// </summary>
        public void LockScreen()
        {
            IsEnabled = false;
        }
    }
}
