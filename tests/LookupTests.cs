// The billing reference and PO number lookup popups (BillingReferenceLookup.aspx / PONumberLookup.aspx?gId=..)
// behind the licence check (a licensed copy on port 8110): a signed-in web user sees their group's entries and
// looks entries up by their first letters through the pages' callbacks (posted as WebForm_DoCallback posts them).
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// One LookupSite, a licensed copy on port 8110, is shared through IClassFixture by the tests
    /// of LookupTests.
    /// </summary>
    public class LookupSite : TestSite
    {
        public LookupSite() : base(8110, true) { }
    }

    public class LookupTests : IClassFixture<LookupSite>
    {
        /// <summary>
        /// Id is both the user's and the group's ID, and its digits end every entry code, for
        /// example "LKBR-990110".
        /// </summary>
        private const int Id = 990110;
        private const string Email = "lookups@example.org";
        private readonly LookupSite _site;

        public LookupTests(LookupSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserLooksUpBillingReferencesAndPONumbersByText()
        {
            Cleanup();
            // The user is on template 1 with no extra role inserted; the test only needs a
            // signed-in session.
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Lookup Test', @Email, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblGroup (ID, GroupName) VALUES (@Id, 'Lookup Test Group')");
            // Each table gets one entry starting "LK" and one starting "XK", both ending in
            // -990110, so a search for "LKBR-9901" must find only the first.
            Execute("INSERT INTO tblBillingReference (GroupID, BillingReference, Description) VALUES (@Id, 'LKBR-990110', 'Found'), (@Id, 'XKBR-990110', 'Other')");
            Execute("INSERT INTO tblPONumber (GroupID, PONumber, Description) VALUES (@Id, 'LKPO-990110', 'Found'), (@Id, 'XKPO-990110', 'Other')");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));

                // Each array holds the page, the callback's router, the name of the value it
                // posts, the prefix to find and the prefix that must be left out.
                foreach (var lookup in new[] { new[] { "BillingReferenceLookup.aspx", "lookupBillingReference", "billingReference", "LKBR", "XKBR" },
                                               new[] { "PONumberLookup.aspx", "lookupPONumber", "poNumber", "LKPO", "XKPO" } })
                {
                    string link = lookup[0] + "?gId=" + Id;
                    string page = _site.Get(link, out final, cookies);
                    Assert.Equal("/" + lookup[0], final.AbsolutePath);
                    // The page itself must list the XK entry, which shows the group's entries are
                    // loaded before any search narrows them.
                    Assert.Contains(lookup[4] + "-990110", page);

                    // For billing references this posts
                    // "router":"lookupBillingReference","billingReference":"LKBR-9901", so only
                    // the entry with that beginning should come back.
                    string found = _site.Callback(link, page, cookies, "\"router\":\"" + lookup[1] + "\",\"" + lookup[2] + "\":\"" + lookup[3] + "-9901\"");
                    Assert.Contains("availableHtml", found);
                    Assert.Contains(lookup[3] + "-990110", found);
                    // The XK entry shares every character except its first letters, so its absence
                    // shows the match starts at the front of the code.
                    Assert.DoesNotContain(lookup[4] + "-990110", found);
                }
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Entries are removed before their group, and the user is matched by ID or email.
        /// </summary>
        private static void Cleanup()
        {
            Execute("DELETE FROM tblBillingReference WHERE GroupID = @Id");
            Execute("DELETE FROM tblPONumber WHERE GroupID = @Id");
            Execute("DELETE FROM tblGroup WHERE ID = @Id");
            Execute("DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email");
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Email", Email, "Password", TestData.Password);
        }
    }
}
