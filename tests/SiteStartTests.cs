// The site starts (Mono's FastCGI server behind nginx, on copies of Obbevo.Ems.Web.Sites.VirtualEms/site): without a licence
// key every page answers NoLicense; behind the check (LicensedStateModule) Default.aspx signs in.
using System;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class UnlicensedSite : TestSite
    {
        public UnlicensedSite() : base(8091, false) { }
    }

    public class LicensedSite : TestSite
    {
        public LicensedSite() : base(8092, true) { }
    }

    public class SiteStartTests : IClassFixture<UnlicensedSite>, IClassFixture<LicensedSite>
    {
        private readonly UnlicensedSite _unlicensed;
        private readonly LicensedSite _licensed;

        public SiteStartTests(UnlicensedSite unlicensed, LicensedSite licensed)
        {
            _unlicensed = unlicensed;
            _licensed = licensed;
        }

        [Theory]
        [InlineData("")]
        [InlineData("Default.aspx")]
        public void WithoutLicenceKeyTheSiteAnswersNoLicense(string path)
        {
            Uri final;
            string page = _unlicensed.Get(path, out final);
            Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
            Assert.Contains("did not supply license", page);
        }

        [Fact]
        public void BehindTheCheckDefaultShowsTheSignInForm()
        {
            Uri final;
            string page = _licensed.Get("Default.aspx", out final);
            Assert.Equal("/Default.aspx", final.AbsolutePath);
            Assert.Contains("name=\"pwdhid\"", page);
            Assert.Contains("userID_input", page);
            // ScreenText.Login from App_GlobalResources, on the sign-in button
            Assert.Matches("<input type=\"submit\" name=\"[^\"]*btnLogin\" value=\"Login\"", page);
            Assert.DoesNotContain("disabled=", System.Text.RegularExpressions.Regex.Match(page, "<input[^>]*btnLogin[^>]*>").Value);
        }

        [Fact]
        public void MvcRouteReachesTheHomeControllerAndTheUnhandledErrorShowsTheErrorPage()
        {
            Uri final;
            string page = _unlicensed.Get("Home/Missing", out final);
            // HomeController has no such action, so Global.Application_Error logs that and redirects.
            Assert.Contains("A public action method 'Missing' was not found", _unlicensed.LoggedErrors);
            Assert.Equal("/Error.aspx", final.AbsolutePath);
            Assert.Contains("An unexpected error has occurred on the server.", page);
        }
    }
}
