// Browse events (BrowseEvents.aspx) behind the licence check (a licensed copy on port 8118): a web user whose
// security template holds the event browser role opens the page and gets its view model for today (the bookings
// come through the page's callback router: BrowseEventsBookingsTests); a user without the role is refused.
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// xUnit shares one instance across the tests of BrowseEventsTests through IClassFixture.
    /// </summary>
    public class BrowseEventsSite : TestSite
    {
        public BrowseEventsSite() : base(8118, true) { }
    }

    public class BrowseEventsTests : IClassFixture<BrowseEventsSite>
    {
        /// <summary>
        /// Id numbers the users only. The template uses the fixed 9118, which is why Cleanup
        /// deletes it by that literal.
        /// </summary>
        private const int Id = 990118;
        private const string Email = "browse.events@example.org", Refused = "browse.refused@example.org";
        private readonly BrowseEventsSite _site;

        public BrowseEventsTests(BrowseEventsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserWithTheEventBrowserRoleGetsTheViewModelForTodayAndAnOtherUserIsRefused()
        {
            Cleanup();
            // Template 9118 holds eventbrowser and login. The refused user is put on template 1
            // and is expected to lack eventbrowser.
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (9118, 'Browse Events Test'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (9118, 'eventbrowser'), (9118, 'login');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES "
                + "(@Id, 'Browse Test', @Email, @Password, 0, 1, 9118, 1), (@Id + 1, 'Refused Test', @Refused, @Password, 0, 1, 1, 1)");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                string page = _site.Get("BrowseEvents.aspx", out final, cookies);
                Assert.Equal("/BrowseEvents.aspx", final.AbsolutePath);
                // Both booking lists are expected empty in the first page load. Only the start of
                // the view model is matched.
                Assert.Contains("vems.browseEventsViewModel = {\"MonthlyBookingResults\":[],\"DailyBookingResults\":[],", page);
                // The expected date is the test process's local date in yyyy-MM-dd form, followed
                // by the midnight time.
                Assert.Contains("\"ListDate\":\"" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "T00:00:00", page);

                var other = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Refused, other));
                string refused = _site.Get("BrowseEvents.aspx", out final, other);
                // Lacking the role sends the user to ExpectedError.aspx, even though the sign-in
                // succeeded.
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            // Users are matched by id or address, so a leftover account with either is removed
            // before the roles and template.
            Execute("DELETE FROM sWebUser WHERE WebUserID IN (@Id, @Id + 1) OR EmailAddress IN (@Email, @Refused);"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = 9118; DELETE FROM sSecurityTemplate WHERE TemplateID = 9118");
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Email", Email, "Refused", Refused, "Password", TestData.Password);
        }
    }
}
