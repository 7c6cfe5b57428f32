/*
 * Contract for showing views by view-model type or instance and for locking the screen; the
 * container binds it to MainWindow.
 */
namespace SIDIIN
{
    public interface IViewConductor
    {
        void ShowViewForModelType<TViewModel>();
        void ShowViewFor(object view);
        void LockScreen();
    }
}
