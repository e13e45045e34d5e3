// Library calls of the web portal that no page makes, against MariaDB on data each test stores (ids 825050-825099):
// the password of an e-mail address and the e-mail templates, the payment-card token request from its holder to
// the card's update (SecurityDatabase 021, database side only), the web user's options saved with the password
// (009 PersonalizationUtility), and the calendar settings and time zone count (EmsConfigurationDb 008).
using System;
using System.Data;
using System.Security.Principal;
using System.Threading;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// One HostedRequest on port 8251, shared by all the class's tests through the fixture.
    /// </summary>
    public class LibraryCallsHost
    {
        public readonly HostedRequest Request = HostedRequest.Create(8251);
    }

    public class LibraryCallsTests : IClassFixture<LibraryCallsHost>, IDisposable
    {
        /// <summary>
        /// Also written as literals in Dispose's SQL, so the two must change together.
        /// </summary>
        private const int UserId = 825050, GroupId = 825050;
        private const string Email = "library825050@websecurity.test";
        /// <summary>
        /// Captured when each test's instance is made, so Dispose can undo the principal set by
        /// WebUserOptionsAreSavedWithThePassword.
        /// </summary>
        private readonly IPrincipal _previous = Thread.CurrentPrincipal;
        private readonly HostedRequest _request;

        /// <summary>
        /// Dispose runs first to clear rows left by an earlier run, then the user is stored with
        /// the password encrypted as the library encrypts it.
        /// </summary>
        public LibraryCallsTests(LibraryCallsHost host)
        {
            _request = host.Request;
            Dispose();
            TestData.Execute("INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, GroupID) VALUES (@Id, 'Library Tester', @Email, @Password, @Group)",
                "Id", UserId, "Email", Email, "Password", PasswordHelper.Encrypt("Library825050!"), "Group", GroupId);
        }

        public void Dispose()
        {
            Thread.CurrentPrincipal = _previous;
            TestData.Execute("DELETE FROM sWebUser WHERE WebUserID = 825050; DELETE FROM sWebUserOption WHERE WebUserID = 825050; DELETE FROM sTokenHolder WHERE WebUserID = 825050;" +
                "DELETE FROM tblBillingReference WHERE GroupID = 825050; DELETE FROM tblWebText WHERE LookupKey = 'Library825050Email';" +
                "DELETE FROM tblBuilding WHERE ID = 825050; DELETE FROM zstblTimeZone WHERE TimeZoneID = 825050");
        }

        [Fact]
        public void PasswordOfAnEmailAddressAndTheEmailTemplates()
        {
            Assert.Equal(PasswordHelper.Encrypt("Library825050!"), SecurityDatabase.GetPasswordFromEmail(Email));
            // An address with no user gives an empty string, not null.
            Assert.Equal("", SecurityDatabase.GetPasswordFromEmail("nobody825050@websecurity.test"));

            TestData.Execute("INSERT INTO tblWebText (LookupKey, ParentTypeID, ParentID, TranslationID, Description, Text) VALUES ('Library825050Email', 0, 0, 0, 'E-mail: library test', '<p>Library</p>')");
            // Select filters the returned table. Indexing [0] throws when the inserted template is
            // not among the rows.
            DataRow template = SecurityDatabase.GetEmailTemplates().Select("LookupKey = 'Library825050Email'")[0];
            Assert.Equal("<p>Library</p>", template["Text"]);
        }

        [Fact]
        public void TokenRequestStoresTheCardOnTheGroupsBillingReferenceOnce()
        {
            // A fresh key, so no earlier request can exist for it.
            string key = Guid.NewGuid().ToString("N");
            Assert.False(SecurityDatabase.IsTokenRequestValid(key));
            SecurityDatabase.SaveTokenHolder(key, "card for library", UserId, "Library Tester");
            Assert.True(SecurityDatabase.IsTokenRequestValid(key));

            // The first completion succeeds and uses up the request. The next two lines show it is
            // no longer valid and a second completion fails.
            Assert.True(SecurityDatabase.CompleteTokenRequest(key, "BR825050", "tok-825050", new DateTime(2031, 12, 1), "VISA", "4242", "stored"));
            Assert.False(SecurityDatabase.IsTokenRequestValid(key));
            Assert.False(SecurityDatabase.CompleteTokenRequest(key, "BR825050", "tok-other", new DateTime(2032, 1, 1), "VISA", "1111", null));

            // The result holds a "Data" table with the card's row and a "Settings" table of
            // registry rows.
            DataSet card = SecurityDatabase.GetTokenForEdit("BR825050", GroupId);
            DataRow data = card.Tables["Data"].Rows[0];
            Assert.Equal("tok-825050", data["Token"]);
            Assert.Equal("4242", data["LastFour"]);
            Assert.Single(card.Tables["Settings"].Select("KeyValue = 'VEMS_UseInternalTokenApproval'"));
            // It encodes its text for the request (EncodeText): it runs in one.
            Assert.Single(((DataTable)_request.Run(() => SecurityDatabase.GetTokenSettings())).Select("KeyValue = 'VEMS_UseInternalTokenApproval'"));

            // Updates the card's expiry, active flag and description; the re-read checks each one.
            SecurityDatabase.UpdateCard("BR825050", GroupId, new DateTime(2033, 6, 1), false, "Card ending 4242", "Library Tester");
            data = SecurityDatabase.GetTokenForEdit("BR825050", GroupId).Tables["Data"].Rows[0];
            Assert.Equal(new DateTime(2033, 6, 1), data["ExpirationDate"]);
            Assert.False(Convert.ToBoolean(data["Active"]));
            Assert.Equal("Card ending 4242", data["Description"]);
        }

        [Fact]
        public void WebUserOptionsAreSavedWithThePassword()
        {
            // The principal carries the seeded user's id, which the personalization save works on.
            Thread.CurrentPrincipal = new ObbevoPrincipal(new BaseIdentity { UserId = UserId, AuditName = "Library Tester" });
            var options = new PersonalizationUtility();
            // A wrong current password is refused, and the option stays at its default,
            // RoomDisplay.Code.
            Assert.False(options.SavePersonzalizationOptions("<userOptions><userOption key=\"VemsDefaultRoomDisplay\" value=\"0\" /></userOptions>", "wrong", "New825050!"));
            Assert.Equal(RoomDisplay.Code, Personalizer.DefaultRoomDisplay);
            // With the right password both the option and the new password are saved.
            Assert.True(options.SavePersonzalizationOptions("<userOptions><userOption key=\"VemsDefaultRoomDisplay\" value=\"1\" /></userOptions>", "Library825050!", "New825050!"));
            Assert.Equal(RoomDisplay.Description, Personalizer.DefaultRoomDisplay);
            Assert.Equal(PasswordHelper.Encrypt("New825050!"), TestData.Scalar("SELECT Password FROM sWebUser WHERE WebUserID = 825050"));
        }

        [Fact]
        public void CalendarSettingsAreSavedAndRead()
        {
            // The settings rows the save writes, kept to put back after.
            var db = Obbevo.Data.DatabaseFactory.CreateDatabase("obbevoConnection");
            // The PAM_ rows as they were before the test, used in finally to put them back.
            DataTable saved = db.ExecuteDataSet(db.GetSqlStringCommand("SELECT KeyValue, Text, Number, Memo FROM tblRegistry WHERE KeyValue LIKE 'PAM_%'")).Tables[0];
            try
            {
                // The size is passed as the text "12" and read back as the number 12. Refresh is
                // needed because the parameters are read from a cache.
                EmsConfigurationDb.SavePamConfiguration("calendar825050", "secret", 1, "Sent by the library test", "Details:", "Edit:", false, "12");
                EmsParameters.Refresh();
                Assert.Equal("calendar825050", EmsParameters.PamUserName);
                Assert.Equal(12, EmsParameters.PamMaxAttachmentSize);
                Assert.Equal("Sent by the library test", EmsParameters.PamMessageAddedToRequest);
                Assert.Equal(1, (int)EmsParameters.PamProvider);
                Assert.False(EmsParameters.PamAllowAttachments);
            }
            finally
            {
                // When the message row did not exist before, the save made it, so it is deleted
                // instead of restored.
                if (saved.Select("KeyValue = 'PAM_MsgAddedToMeetingRequest'").Length == 0)
                    TestData.Execute("DELETE FROM tblRegistry WHERE KeyValue = 'PAM_MsgAddedToMeetingRequest'");
                // The as casts turn DBNull into null for the parameters.
                foreach (DataRow row in saved.Rows)
                    TestData.Execute("UPDATE tblRegistry SET Text = @Text, Number = @Number, Memo = @Memo WHERE KeyValue = @Key",
                        "Key", row["KeyValue"], "Text", row["Text"] as string, "Number", row["Number"] as int?, "Memo", row["Memo"] as string);
                EmsParameters.Refresh();
            }
        }

        [Fact]
        public void TimeZoneCountGrowsWithABuildingInANewTimeZone()
        {
            // The count read before the new time zone and building are inserted; it must grow by
            // exactly one.
            int before = EmsConfigurationDb.CountOfTimezones;
            TestData.Execute("INSERT INTO zstblTimeZone (TimeZoneID, TimeZone, TimeZoneName, MinuteBias) VALUES (825050, '(GMT+05:45) Library Time', 'Library Time', 345)");
            TestData.Execute("INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (825050, 'LIB-B', 'Library Building', 825050)");
            Assert.Equal(before + 1, EmsConfigurationDb.CountOfTimezones);
        }
    }
}
