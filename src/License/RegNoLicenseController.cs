using System;
using Evvovik.Sidexis.Business.Common.Contracts.Licensing;
using SIDIIN.Business;

namespace SIDIIN.License
{
    /// <summary>
    /// Asks the platform's licence service about the [Logon] client of the current request.
    /// </summary>
    public class RegNoLicenseController : IRegNoLicenseController
    {
        private readonly ILicenseService _licenseService;
        private readonly Func<SidiinConfig> _sidiinConfigFactory;

        public RegNoLicenseController(ILicenseService licenseService, Func<SidiinConfig> sidiinConfigFactory)
        {
            _licenseService = licenseService;
            _sidiinConfigFactory = sidiinConfigFactory;
        }

        /// <summary>
        /// The configuration is read at each check, so the client is the one in the current
        /// Sidiin_in.ini.
        /// </summary>
        public bool CheckClientKey()
        {
            var sidiinConfig = _sidiinConfigFactory();
            return _licenseService.IsClientKeyValid(sidiinConfig.Logon_ClientName, sidiinConfig.Logon_ClientCode);
        }
    }
}
