// Tests of Obbevo.Ems.License against MariaDB (db/setup.sh must have run): the database holds no
// licence key, so the licence read from it grants nothing.
using Obbevo.Ems.License;
using Xunit;

namespace Obbevo.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void DatabaseWithoutKeyGivesNoLicensedFeatures()
        {
            var license = new EmsLicense();
            Assert.Empty(license.LicensedKeys);
            Assert.False(license.HasVirtualLicense);
            Assert.False(license.HasReserveLicense);
            Assert.False(license.HasRequestLicense);
            Assert.False(license.HasResourcesLicense);
            Assert.False(license.HasFloorMapLicense);
            Assert.Equal(0, license.AllowedNumberOfWebUsers);
            Assert.Equal(0, license.AllowedNumberOfWebTemplates);
            Assert.Null(license.CompanyName);
        }

        [Fact]
        public void NamedLicenseRecordWithoutKeyIsNotLicensed()
        {
            var license = new EmsLicense(2012);
            Assert.Empty(license.LicensedKeys);
            Assert.False(license.HasVirtualLicense);
            Assert.False(license.HasAuthenticationLicense);
        }
    }
}
