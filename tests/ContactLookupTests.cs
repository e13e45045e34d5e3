// The contact lookup popup (Contact_lookup.aspx?gId=..&ProcessTemplateId=..) behind the licence check (a licensed
// copy on port 8104): a signed-in web user adds another group as a contact of their group through the page's
// addContact callback (posted as WebForm_DoCallback posts it), sees it listed, and makes it the default.
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class ContactLookupSite : TestSite
    {
        public ContactLookupSite() : base(8104, true) { }
    }

    public class ContactLookupTests : IClassFixture<ContactLookupSite>
    {
        private const int Id = 990104;
        private const int ContactGroupId = 990105;
        private const string Email = "contact.lookup@example.org";
        private readonly ContactLookupSite _site;

        public ContactLookupTests(ContactLookupSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserAddsAContactToTheirGroupAndMakesItTheDefault()
        {
            Cleanup();
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Contact Lookup Test', @Email, @Password, 0, 1, 1, 1)");
            Execute("INSERT INTO tblGroup (ID, GroupName, Phone, EmailAddress) VALUES (@Id, 'Lookup Test Group', '555-0100', 'group@example.org'), (@ContactGroupId, 'Jordan Rivers', '555-0105', 'jordan@example.org')");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));

                string link = "Contact_lookup.aspx?gId=" + Id + "&ProcessTemplateId=1";
                string page = _site.Get(link, out final, cookies);
                Assert.Equal("/Contact_lookup.aspx", final.AbsolutePath);

                string added = _site.Callback(link, page, cookies, "\"router\":\"addContact\",\"groupId\":" + ContactGroupId);
                Assert.Contains("\"contactName\":\"Jordan Rivers\"", added);
                int contactId = Convert.ToInt32(Scalar("SELECT ID FROM tblContact WHERE GroupID = @Id AND ContactGroupID = @ContactGroupId AND Contact = 'Jordan Rivers' AND Active = 1"));
                Assert.Contains("\"contactId\":\"" + contactId + "\"", added);
                Assert.Contains("<td>Jordan Rivers</td>", _site.Get(link, out final, cookies));

                string madeDefault = _site.Callback(link, page, cookies, "\"router\":\"setDefaultContact\",\"contactId\":" + contactId);
                Assert.Contains("Jordan Rivers</td\\u003e<td\\u003eYes</td\\u003e", madeDefault);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT IsDefault FROM tblContact WHERE ID = " + contactId)));
            }
            finally
            {
                Cleanup();
            }
        }

        private static void Cleanup()
        {
            Execute("DELETE FROM tblContact WHERE GroupID = @Id");
            Execute("DELETE FROM tblGroup WHERE ID IN (@Id, @ContactGroupId)");
            Execute("DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email");
        }

        private static void Execute(string sql)
        {
            TestData.Execute(sql, Values);
        }

        private static object Scalar(string sql)
        {
            return TestData.Scalar(sql, Values);
        }

        private static readonly object[] Values = { "Id", Id, "ContactGroupId", ContactGroupId, "Email", Email, "Password", TestData.Password };
    }
}
