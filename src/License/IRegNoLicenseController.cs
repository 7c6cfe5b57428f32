/*
 * Contract for a single yes-or-no client key check, bound to RegNoLicenseController in the
 * container.
 */
namespace SIDIIN.License
{
    public interface IRegNoLicenseController
    {
        bool CheckClientKey();
    }
}
