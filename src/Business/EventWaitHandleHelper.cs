using System.Threading;
using OwsCore.Tools.Extensions.Logging.Contracts;

namespace SIDIIN.Business
{
    public static class EventWaitHandleHelper
    {
        /// <summary>
        /// Opens the named event that other processes share, or creates it, not signaled, when it
        /// does not exist yet. It stays signaled until it is reset.
        /// </summary>
        public static EventWaitHandle GetEventWaitHandle(string name, ILogger logger)
        {
            bool createdNew;
            var eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, name, out createdNew);
            logger.Info(string.Format(createdNew ? "Created the event '{0}'." : "Opened the existing event '{0}'.", name));
            return eventWaitHandle;
        }
    }
}
