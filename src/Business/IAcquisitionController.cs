/*
 * Contract for a start/stop controller that also supplies a closing action.
 */
namespace SIDIIN.Business
{
    interface IAcquisitionController : IAppCloseOverride
    {
        void Start();
        void Stop();
    }
}
