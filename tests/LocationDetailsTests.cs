// The location details popup (LocationDetails.aspx?BuildingId=..&RoomId=..) behind the licence check (a licensed copy
// on port 8116): a signed-in web user whose security template holds the locationdetails role sees a room's building,
// code, setup capacities and features and a building alone; once the role is taken away the page is refused.
using System;
using System.Net;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// One LocationDetailsSite, a licensed copy on port 8116, is shared by every test of
    /// LocationDetailsTests through IClassFixture.
    /// </summary>
    public class LocationDetailsSite : TestSite
    {
        public LocationDetailsSite() : base(8116, true) { }
    }

    public class LocationDetailsTests : IClassFixture<LocationDetailsSite>
    {
        /// <summary>
        /// Id 990116 is the key of every inserted row, the security template included, so Cleanup
        /// can find them all by it.
        /// </summary>
        private const int Id = 990116;
        private const string Email = "location.details@example.org";
        private readonly LocationDetailsSite _site;

        public LocationDetailsTests(LocationDetailsSite site)
        {
            _site = site;
        }

        [Fact]
        public void AUserWithTheRoleSeesARoomAndItsBuildingAndOneWithoutIsRefused()
        {
            Cleanup();
            // The room gets one setup type with capacities 4 and 18 and one feature; these come
            // back in the page's JSON as SetupTypes and Features.
            Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Location Viewer');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'locationdetails');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES (@Id, 'Location Test', @Email, @Password, 0, 1, @Id, 1);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID, Notes) VALUES (@Id, 'WLB', 'Willowbrook Hall', 1, 'Enter by the east door');"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description, Size) VALUES (@Id, @Id, 'WL-204', 'Harbour Room', '40 m2');"
                + "INSERT INTO tblSetupType (ID, Description) VALUES (@Id, 'Boardroom Oval');"
                + "INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (@Id, @Id, 4, 18);"
                + "INSERT INTO tblFeature (ID, Description) VALUES (@Id, 'Tide Projector');"
                + "INSERT INTO tblRoomFeature (RoomID, FeatureID) VALUES (@Id, @Id)");
            try
            {
                Uri final;
                CookieContainer cookies = SignIn();
                // ProcessTemplateId=-1 is passed with the building and room; the final path must
                // still be the page itself, meaning the user was not redirected.
                string room = _site.Get("LocationDetails.aspx?BuildingId=" + Id + "&RoomId=" + Id + "&ProcessTemplateId=-1", out final, cookies);
                Assert.Equal("/LocationDetails.aspx", final.AbsolutePath);
                // The heading joins the building and room descriptions with " - "; the "Default
                // Title" part does not come from any inserted row.
                Assert.Contains("Willowbrook Hall - Harbour Room / Default Title", room);
                Assert.Contains("\"BuildingCode\":\"WLB\",\"BuildingDescription\":\"Willowbrook Hall\",\"BuildingNotes\":\"Enter by the east door\"", room);
                Assert.Contains("\"RoomCode\":\"WL-204\",\"RoomDescription\":\"Harbour Room\"", room);
                Assert.Contains("\"Size\":\"40 m2\"", room);
                // The room setup's MinCapacity and Capacity columns appear in the JSON as
                // MinCapacity 4 and MaxCapacity 18.
                Assert.Contains("\"SetupTypes\":[{\"MinCapacity\":4,\"MaxCapacity\":18,\"Description\":\"Boardroom Oval\"}]", room);
                Assert.Contains("\"Features\":[{\"Description\":\"Tide Projector\"}]", room);

                // With BuildingId alone the page still opens and shows the building, and the room
                // fields are null.
                string building = _site.Get("LocationDetails.aspx?BuildingId=" + Id, out final, cookies);
                Assert.Equal("/LocationDetails.aspx", final.AbsolutePath);
                Assert.Contains("\"BuildingDescription\":\"Willowbrook Hall\"", building);
                Assert.Contains("\"RoomCode\":null", building);

                // Only the locationdetails role is removed, so the user keeps login and can still
                // sign in; the refusal is checked with a new session from SignIn().
                Execute("DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id AND RoleName = 'locationdetails'");
                string refused = _site.Get("LocationDetails.aspx?BuildingId=" + Id + "&RoomId=" + Id, out final, SignIn());
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                // Besides the redirect, the refused page must not contain the room's description.
                Assert.DoesNotContain("Harbour Room", refused);
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Signs the test user in by posting Default.aspx's form; gives the session's cookies.
        /// </summary>
        private CookieContainer SignIn()
        {
            var cookies = new CookieContainer();
            // The assertion stops the test at once if the sign-in did not produce a signed-in
            // page.
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
            return cookies;
        }

        private static void Cleanup()
        {
            // Deletes run from room features and setups through room and building to user, role
            // and template, the reverse of the order of the inserts.
            Execute("DELETE FROM tblRoomFeature WHERE RoomID = @Id; DELETE FROM tblFeature WHERE ID = @Id; DELETE FROM tblRoomSetup WHERE RoomID = @Id;"
                + "DELETE FROM tblSetupType WHERE ID = @Id; DELETE FROM tblRoom WHERE ID = @Id; DELETE FROM tblBuilding WHERE ID = @Id;"
                + "DELETE FROM sWebUser WHERE WebUserID = @Id OR EmailAddress = @Email; DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id;"
                + "DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
        }

        private static void Execute(string sql)
        {
            // Id, Email and Password are handed over as name/value pairs for the SQL's @
            // parameters.
            TestData.Execute(sql, "Id", Id, "Email", Email, "Password", TestData.Password);
        }
    }
}
