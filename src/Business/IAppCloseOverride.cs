/*
 * Contract that hands back an Action for use while the application closes.
 */
using System;

namespace SIDIIN.Business
{
    interface IAppCloseOverride
    {
        Action ExecuteOnClosing();
    }
}
