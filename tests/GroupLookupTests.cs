// The group lookup popup (GroupLookup.aspx?ProcessTemplateId=..) behind the licence check (a licensed copy on
// port 8108): a signed-in web user finds a group through the page's getGroupsContaining callback, adds it to the
// groups they can book for with addGroup and takes it off again with removeGroup (posted as WebForm_DoCallback does).
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class GroupLookupSite : TestSite
    {
        /// <summary>
        /// Fixture: one site on port 8108 shared by the class's tests.
        /// </summary>
        public GroupLookupSite() : base(8108, true) { }
    }

    public class GroupLookupTests : IClassFixture<GroupLookupSite>
    {
        /// <summary>
        /// The user's key, kept apart from GroupId so the user and group rows cannot be confused in
        /// cleanup.
        /// </summary>
        private const int Id = 990108;
        private const int GroupId = 990109;
        private const string Email = "group.lookup@example.org";
        private readonly GroupLookupSite _site;

        public GroupLookupTests(GroupLookupSite site)
        {
            _site = site;
        }

        [Fact]
        public void ASignedInUserFindsAGroupAddsItAndRemovesIt()
        {
            // Removes leftovers from an aborted run before inserting rows with fixed keys.
            Cleanup();
            Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Group Lookup Test', @Email, @Password, 0, 1, 1, 1)");
            // The distinctive name lets the "Quillfeather" search below find this group alone
            // among existing groups.
            Execute("INSERT INTO tblGroup (ID, GroupName) VALUES (@GroupId, 'Quillfeather Lookup Group')");
            try
            {
                var cookies = new CookieContainer();
                Uri final;
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));

                // The ProcessTemplateId of 1 in the link is what the added sWebUserGroup row is
                // checked to carry.
                const string link = "GroupLookup.aspx?ProcessTemplateId=1";
                string page = _site.Get(link, out final, cookies);
                Assert.Equal("/GroupLookup.aspx", final.AbsolutePath);

                string found = _site.Callback(link, page, cookies, "\"router\":\"getGroupsContaining\",\"groupNameContains\":\"Quillfeather\"");
                // The search result's JSON escapes the quote after addGroup, hence the backslash
                // in the expected text.
                Assert.Contains("addGroup\\\", {groupId: " + GroupId + "})", found);
                Assert.Contains("Quillfeather Lookup Group", found);

                string added = _site.Callback(link, page, cookies, "\"router\":\"addGroup\",\"groupId\":" + GroupId);
                Assert.Contains("\"groupsOnUserHtml\"", added);
                Assert.Contains("Quillfeather Lookup Group", added);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM sWebUserGroup WHERE WebUserID = @Id AND GroupID = @GroupId AND ProcessTemplateID = 1")));
                // A fresh GET now renders a removeGroup call for the group, so the add is visible
                // beyond the callback's reply.
                Assert.Contains("groupLookup(\"removeGroup\", {groupId: " + GroupId + "})", _site.Get(link, out final, cookies));

                // Posts with the page fetched before the add. Its form fields serve the callback,
                // and its stale group list does not matter.
                string removed = _site.Callback(link, page, cookies, "\"router\":\"removeGroup\",\"groupId\":" + GroupId);
                Assert.Contains("\"groupsOnUserHtml\"", removed);
                Assert.DoesNotContain("Quillfeather Lookup Group", removed);
                // Counts by user only, so this also proves no other group link is left for the
                // user.
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM sWebUserGroup WHERE WebUserID = @Id")));
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Links go first, then the group and user they refer to. The user is also matched by
        /// e-mail.
        /// </summary>
        private static void Cleanup()
        {
            Execute("DELETE FROM sWebUserGroup WHERE WebUserID = @Id");
            Execute("DELETE FROM tblGroup WHERE ID = @GroupId");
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

        /// <summary>
        /// Name/value pairs passed to TestData for every statement and query in the class.
        /// </summary>
        private static readonly object[] Values = { "Id", Id, "GroupId", GroupId, "Email", Email, "Password", TestData.Password };
    }
}
