/*
 * Builds the ordered list of bootstrapper configurations for this application, placing the
 * application's own configuration between shared API setup and initialization-service setup.
 */
using System.Collections.Generic;
using OwsCore.Common.Registration.BootstrapperConfigurations;
using OwsCore.Tools.Extensions.Container.Contracts;

namespace SIDIIN.BootstrapperConfigurations
{
    public static class SidiinBootstrapperConfigurationFactory
    {
        public static IEnumerable<IOwsBootstrapperConfiguration> GetConfiguration()
        {
            // A new list with new configuration objects is made on each call, so callers never
            // share instances between calls.
            return new List<IOwsBootstrapperConfiguration>
                   {
                       new BootstrapperEssentialConfiguration(),
                       new BootstrapperRestClientConfiguration(),
                       new BootstrapperClientRoleConfiguration(),
                       new BootstrapperApiConfiguration(),
                       new BootstrapperSidiinConfiguration(),
                       new BootstrapperInitializationServiceConfiguration(),
                       new BootstrapperSironaConfiguration(),
                   };
        }
    }
}
