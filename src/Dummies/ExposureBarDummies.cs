/*
 * Minimal traybar view, view model and model that only carry properties. ViewModel and Model can
 * be set by callers; the other properties have private setters that these classes do not assign,
 * so they read null.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Evvovik.Sidexis.Business.Common.Contracts.Traybar;
using Evvovik.Sidexis.Presentation.Common.Contracts.Traybar;

namespace SIDIIN.Dummies
{
    internal class CommandTraybarItemViewDummy : ICommandTraybarItemView
    {
        /// <summary>
        /// Holds whatever view model a caller assigns and does nothing else with it.
        /// </summary>
        public ICommandTraybarItemViewModel ViewModel { get; set; }
    }

    internal class CommandTraybarItemViewModelDummy : ICommandTraybarItemViewModel, INotifyPropertyChanged
    {
        public ICommandTraybarItemModel Model { get; set; }
        public ICommand Command { get; private set; }
        public object Content { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    internal class CommandTraybarItemModelDummy : ICommandTraybarItemModel
    {
        public ICommand Command { get; private set; }
        public BitmapSource Icon { get; private set; }
        public string TooltipText { get; private set; }
        public object Content { get; private set; }
    }
}
