// Tests of the query-string encryption (Obbevo.Web.Core, key from App.config's QueryStringKey
// as the site reads it from web.config) and of the salted password hash (Obbevo.Security).
using System;
using System.Web;
using Obbevo.Security;
using Obbevo.Web.Core;
using Xunit;

namespace Obbevo.Tests
{
    public class SecurityTests
    {
        private static string encrypt(bool useDes)
        {
            var qs = new SecureQueryString(useDes);
            qs["BookingId"] = "42";
            qs["Mode"] = "edit";
            // EncryptedString is "data=" plus the url-encoded cipher text.
            return HttpUtility.UrlDecode(qs.EncryptedString.Substring("data=".Length));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SecureQueryStringRoundTrips(bool useDes)
        {
            var qs = new SecureQueryString(encrypt(useDes), useDes);
            Assert.Equal("42", qs["BookingId"]);
            Assert.Equal("edit", qs["Mode"]);
        }

        [Fact]
        public void SecureQueryStringRefusesTamperedValue()
        {
            byte[] data = Convert.FromBase64String(encrypt(false));
            data[data.Length - 1] ^= 0x55;
            Assert.Throws<InvalidSecureQueryStringException>(() => new SecureQueryString(Convert.ToBase64String(data)));
        }

        [Fact]
        public void PasswordHashVerifiesOnlyTheRightPassword()
        {
            string hash = PasswordHash.ComputeHash("Corr3ct horse", null);
            Assert.True(PasswordHash.VerifyHash("Corr3ct horse", hash));
            Assert.False(PasswordHash.VerifyHash("corr3ct horse", hash));
        }
    }
}
