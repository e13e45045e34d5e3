/*
 * Supplies BaseLicense with encrypted license text by record id, plus a web-user count.
 */
namespace Obbevo.License
{
    public interface ILicenseDb
    {
        string GetLicense(int LicenseId);

        int WebUserCount { get; }
    }
}
