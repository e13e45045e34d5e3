// The account page AccountManagement.aspx behind the licence check (a licensed copy on port 8232), through the web
// methods its script calls (ServerApi.asmx): a guest (holding role createaccount) signs up with the answer of the
// page's captcha, while mismatched passwords, an e-mail address that has an account and a wrong answer each get the
// page's message and make no account; Confirmation.aspx mails the activation link to the pickup folder (the sign-in
// message's link sends it again), MobileLink.aspx activates the account from it and the user signs in. A signed-in
// user saves time zone, password and e-mail opt-out (a save someone stepped on, and another user's address, are refused), adds and removes a delegate (whose page then
// offers acting as the user), saves the defaults of a process template and adds and removes favourite rooms. New
// accounts are created active and the mail server is set while the copy starts (and, for the save, the proc's read).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbevo.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Fixture for the account tests. It inserts the templates, menu, building, rooms, department
    /// field and two users the tests use. Then it sets registry values only for as long as the site
    /// copy takes to start, and restores them afterwards.
    /// </summary>
    public class AccountManagementSite : IDisposable
    {
        /// <summary>
        /// Base of every row id the fixture owns. Templates and menu items are Id and Id + 1, rooms
        /// Id and Id + 1, Dana is Id + 10 (823210) and Eli is Id + 11 (823211).
        /// </summary>
        public const int Id = 823200;
        public readonly TestSite Site;
        private readonly bool _guestHadRole;

        public AccountManagementSite()
        {
            // Records whether the guest template (-1) already had createaccount, so Cleanup
            // removes that role only when this fixture added it. The INSERT IGNORE below leaves an
            // existing role untouched.
            _guestHadRole = AccountManagementTests.Query("SELECT COUNT(*) FROM sSecurityTemplateRole WHERE TemplateID = -1 AND RoleName = 'createaccount'") != "0";
            // Clears rows left by a run that never disposed, so the inserts below do not hit
            // duplicate keys.
            Cleanup();
            // Dana may edit her account (createaccount) and delegate; Eli, an administrator, is the delegate. Template
            // Id allows personalization and books the two rooms of building Id (its menu item lists it for Dana).
            AccountManagementTests.Execute("INSERT IGNORE INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (-1, 'createaccount');"
                + "INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Account Test'), (@Id + 1, 'Account Test Admin');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'createaccount'), (@Id, 'delegation'), (@Id + 1, 'login'), (@Id + 1, 'admin');"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID, AllowPersonalization, BuildingID) VALUES (@Id, 'Account Meetings', 1, 1, 1, @Id);"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO sWebMenu (MenuID, ParentID, MenuText, Link, Sequence, AuthenticatedOnly, TemplateID) VALUES (@Id + 1, 0, 'Account Book', '', 50, 1, 0), (@Id, @Id + 1, 'Account Meetings', 'RoomRequest.aspx', 50, 1, @Id);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'ACC', 'Account Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'A1', 'Account Room 1'), (@Id + 1, @Id, 'A2', 'Account Room 2');"
                + "INSERT INTO tblRoomWebTemplate (RoomID, TemplateID) VALUES (@Id, @Id), (@Id + 1, @Id);"
                + "INSERT INTO tblUDFDefinition (ID, Description, Prompt, FieldType, ParentTypeID, Sequence) VALUES (@Id, 'Department', 'Your department', 1, -62, 1);"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES "
                + "(@Id + 10, 'Dana Account', @Dana, @Password, 0, 1, @Id, 1), (@Id + 11, 'Eli Account', @Eli, @Password, 0, 1, @Id + 1, 1)");
            // Each entry is column, registry key, value. Security status 0 makes new accounts
            // active, and the mail server and sender address let the copy send its mails.
            var settings = new[] { new[] { "Number", "VEMS_User_SecurityStatus", "0" }, new[] { "Text", "VEMS_EmailServer", "localhost" },
                new[] { "Text", "VEMS_EmailSenderAddress", "portal@example.org" } };
            // Reads each current value first so the finally block can write it back. Query turns a
            // null column into "", so a null is restored as "".
            var saved = settings.Select(s => new[] { s[0], s[1], AccountManagementTests.Query("SELECT " + s[0] + " FROM tblRegistry WHERE KeyValue = '" + s[1] + "'") }).ToList();
            foreach (string[] s in settings)
                AccountManagementTests.Setting(s[0], s[1], s[2]);
            // The finally restores the saved values whether the site starts or throws, so the
            // other classes of the collection find the registry as it was.
            try
            {
                Site = new TestSite(8232, true);
            }
            finally
            {
                foreach (string[] s in saved)
                    AccountManagementTests.Setting(s[0], s[1], s[2]);
            }
        }

        public void Dispose()
        {
            // The site is stopped before its rows are deleted.
            Site.Dispose();
            Cleanup();
        }

        private void Cleanup()
        {
            // Child rows go before the rows they point to: answers before their definition, view
            // rooms before views, rooms before the building, and roles before templates. Users are
            // matched by address, so a guest account left by a failed test goes too.
            AccountManagementTests.Execute("DELETE FROM tblUDFAnswer WHERE UDFTypeID = @Id; DELETE FROM tblUDFDefinition WHERE ID = @Id;"
                + "DELETE FROM sWebUserViewRoom WHERE RoomID IN (@Id, @Id + 1); DELETE FROM sWebUserView WHERE WebUserID = @Id + 10;"
                + "DELETE FROM sWebUserOption WHERE TemplateID = @Id; DELETE FROM sWebDelegate WHERE WebUserID = @Id + 10;"
                + "DELETE FROM sWebUser WHERE EmailAddress IN (@Dana, @Eli, @Guest);"
                + "DELETE FROM tblRoomWebTemplate WHERE TemplateID = @Id; DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1); DELETE FROM tblBuilding WHERE ID = @Id;"
                + "DELETE FROM sWebMenu WHERE MenuID IN (@Id, @Id + 1); DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id;"
                + "DELETE FROM tblWebTemplate WHERE TemplateID = @Id; DELETE FROM sSecurityTemplateRole WHERE TemplateID IN (@Id, @Id + 1);"
                + "DELETE FROM sSecurityTemplate WHERE TemplateID IN (@Id, @Id + 1)"
                + (_guestHadRole ? "" : "; DELETE FROM sSecurityTemplateRole WHERE TemplateID = -1 AND RoleName = 'createaccount'"));
        }
    }

    // Its site starts with settings set for it (the mail server), which the other classes of this collection set or read too.
    [Collection("Settings at site start")]
    public class AccountManagementTests : IClassFixture<AccountManagementSite>
    {
        private const int Id = AccountManagementSite.Id;
        private const string Dana = "account.dana@example.org", Eli = "account.eli@example.org", Guest = "account.guest@example.org";
        private readonly TestSite _site;

        public AccountManagementTests(AccountManagementSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void AGuestSignsUpActivatesFromTheMailedLinkAndSignsIn()
        {
            // The pickup folder the copy writes mails into as .eml files sits beside the site
            // folder.
            string mail = Path.Combine(Path.GetDirectoryName(_site.SiteFolder), "mail");
            var cookies = new CookieContainer();
            Uri final;
            // Without a sign-in the page offers the create form, shown by IsCreate in its model.
            string page = _site.Get("AccountManagement.aspx", out final, cookies);
            Assert.Contains("\"IsCreate\":true", page);
            // The captcha is printed as "a + b = " before its input. With "3 + 4" the answer is 7,
            // and the input's name travels back as captchaName.
            Match captcha = Regex.Match(page, "(\\d+) \\+ (\\d+) = <input type=\"text\" name=\"([^\"]+)\"");
            Assert.True(captcha.Success, page);
            int sum = int.Parse(captcha.Groups[1].Value) + int.Parse(captcha.Groups[2].Value);
            // Varies only the address, the confirm password and the captcha answer. Every call
            // also answers the Department field (definition Id) with "Facilities" and asks for
            // time zone 2.
            Func<string, string, int, JToken> save = (email, confirm, answer) => Api("SaveAccount", new
            {
                user = new { EmailAddress = email, UserName = "Account Guest", TimeZoneId = 2, Password = "Secret#1", ConfirmPassword = confirm,
                    UserDefinedFields = new[] { new { Id, Answer = "Facilities" } } },
                captchaName = captcha.Groups[3].Value,
                captchaAnswer = answer.ToString()
            }, cookies);

            // Each refused attempt breaks exactly one rule. The first has mismatched passwords,
            // the second uses Dana's existing address with everything else right, and the third
            // gives a wrong answer (sum + 1).
            Assert.Equal("Passwords Do Not Match", (string)save(Guest, "Secret#2", sum)["Message"]);
            Assert.Equal("Account Management User Already Exists", (string)save(Dana, "Secret#1", sum)["Message"]);
            Assert.Equal("Enter Valid Code", (string)save(Guest, "Secret#1", sum + 1)["Message"]);
            // None of the three refused saves left a row behind.
            Assert.Equal("0", Query("SELECT COUNT(*) FROM sWebUser WHERE EmailAddress = @Guest"));
            try
            {
                // The status is forced to 0 only around the save that succeeds, then written back
                // in the finally even if the save throws.
                string state = Query("SELECT Number FROM tblRegistry WHERE KeyValue = 'VEMS_User_SecurityStatus'");
                Setting("Number", "VEMS_User_SecurityStatus", "0");
                JToken created;
                try
                {
                    created = save(Guest, "Secret#1", sum);
                }
                finally
                {
                    Setting("Number", "VEMS_User_SecurityStatus", state);
                }
                // The expected "2 0 0 Facilities" is the requested time zone 2, status 0 and
                // Validated 0 (not yet activated), then the field answer. Without an answer row
                // the join gives no row, Query gives "" and the check fails.
                Assert.Equal("2 0 0 Facilities", Query("SELECT CONCAT_WS(' ', w.TimeZoneID, w.SecurityStatus, w.Validated, a.FieldValue) FROM sWebUser w "
                    + "JOIN tblUDFAnswer a ON a.ParentID = w.WebUserID AND a.ParentTypeID = -62 AND a.UDFTypeID = @Id WHERE w.EmailAddress = @Guest"));
                // RedirectUrl is absolute; cutting off the site's Url leaves the relative path
                // that Get expects.
                string confirmation = _site.Get(((string)created["RedirectUrl"]).Substring(_site.Url.Length), out final, cookies);
                Assert.EndsWith("/Confirmation.aspx", final.AbsolutePath);
                Assert.Contains("A Confirmation Has Been Sent To " + Guest, confirmation);

                // Single needs exactly one mail. The refused saves sent none, and the finally
                // empties the folder for later runs.
                string message = File.ReadAllText(Directory.GetFiles(mail, "*.eml").Single());
                Assert.Matches("(?m)^To: <?" + Regex.Escape(Guest), message);
                // Undoes quoted-printable encoding. It first drops the soft line breaks "=" plus
                // newline, then turns each =XX into its character, so "=3D" becomes "=".
                string body = Regex.Replace(Regex.Replace(message, "=\r?\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
                // HtmlDecode turns the &amp; of the href back into & so the query string can be
                // followed.
                string link = WebUtility.HtmlDecode(Regex.Match(body, "href=\"([^\"]*/MobileLink\\.aspx\\?[^\"]+)\"").Groups[1].Value);
                Assert.Contains("ConfirmType=ActivateAccount", link);
                // An account that is not yet validated does not get signed in.
                string notValidated = _site.SignIn(Guest, new CookieContainer(), "Secret#1");
                Assert.DoesNotContain("vems.isAuthd = true;", notValidated);

                // The sign-in message's link (vems.sendEmail) sends the activation mail again.
                Api("SendAccountEmail", new { emailHash = Regex.Match(notValidated, "vems.sendEmail\\('([^']+)'\\)").Groups[1].Value }, new CookieContainer());
                // The raw mails still hold the encoded "=3D", so the count looks for that form.
                // Two mails match: the first one and the one sent again.
                Assert.Equal(2, Directory.GetFiles(mail, "*.eml").Count(f => File.ReadAllText(f).Contains("ConfirmType=3DActivateAccount")));

                // Following the link needs no cookies. It activates the account and ends on
                // Default.aspx.
                _site.Get(link.Substring(_site.Url.Length), out final);
                Assert.EndsWith("/Default.aspx", final.AbsolutePath);
                // Query turns the bit column into "True".
                Assert.Equal("True", Query("SELECT Validated FROM sWebUser WHERE EmailAddress = @Guest"));
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Guest, new CookieContainer(), "Secret#1"));
            }
            finally
            {
                // The answer rows are deleted through a join on the user before the user row is
                // deleted. The mails are deleted so the next run's Single finds only its own.
                Execute("DELETE a FROM tblUDFAnswer a JOIN sWebUser w ON w.WebUserID = a.ParentID WHERE w.EmailAddress = @Guest; DELETE FROM sWebUser WHERE EmailAddress = @Guest");
                foreach (string file in Directory.GetFiles(mail, "*.eml"))
                    File.Delete(file);
            }
        }

        [Fact]
        public void ASignedInUserSavesTimeZonePasswordAndOptOutUnlessSteppedOnOrTheAddressIsTaken()
        {
            var cookies = new CookieContainer();
            _site.SignIn(Dana, cookies);
            JObject model = Model(cookies);
            Assert.True((bool)model["ShowAccountDetailsTab"]);
            // The counter guards against lost updates. A save must carry the value it read, and a
            // successful save returns the new value.
            int counter = (int)model["userInfoViewModel"]["ChangeCounter"];
            Func<string, int, JToken> save = (email, changeCounter) => Api("SaveAccount", new
            {
                user = new { EmailAddress = email, UserName = "Dana Account", TimeZoneId = 5, Password = "NewSecret#3", ConfirmPassword = "NewSecret#3",
                    EmailOptOut = true, ChangeCounter = changeCounter }
            }, cookies);
            try
            {
                JToken saved = save(Dana, counter);
                Assert.Equal("Account Management Action Successful", (string)saved["Message"]);
                // Expects time zone 5, opt-out 1 and the new password stored as PasswordHelper's
                // TripleDES form, so the check compares against that encryption and not the plain
                // text.
                Assert.Equal("5 1 " + PasswordHelper.TripleDESEncrypt("NewSecret#3"), Query("SELECT CONCAT_WS(' ', TimeZoneID, EmailOptOut, Password) FROM sWebUser WHERE EmailAddress = @Dana"));
                // The counter read before the first save is now stale, so the same save is
                // refused.
                Assert.Equal("Account Management Update Failed Stepped On", (string)save(Dana, counter)["Message"]);
                // Uses the fresh counter so the only rule broken is that Eli's address is taken.
                Assert.Equal("Account Management Update Failed Duplicate Email", (string)save(Eli, (int)saved["ChangeCounter"])["Message"]);
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Dana, new CookieContainer(), "NewSecret#3"));
            }
            finally
            {
                // Restores Dana to the fixture's password and settings, because the other tests
                // sign her in with TestData.Password and xUnit fixes no test order.
                Execute("UPDATE sWebUser SET Password = @Password, TimeZoneID = 1, EmailOptOut = 0 WHERE EmailAddress = @Dana");
            }
        }

        [Fact]
        public void AUserAddsAndRemovesADelegateWhoMayThenActForThem()
        {
            var cookies = new CookieContainer();
            _site.SignIn(Dana, cookies);
            try
            {
                Assert.True((bool)Model(cookies)["ShowDelegatesTab"]);
                // A part of the user name is enough; the one match is Eli, id Id + 11.
                JToken found = Api("SearchForDelegates", new { searchFor = "Eli Acc" }, cookies);
                Assert.Equal(Id + 11, (int)found.Single()["WebUserId"]);
                // The add answers with the user's delegate list, here just Eli.
                Assert.Equal(Eli, (string)Api("AddRemoveDelegate", new { actionToTake = "Add", delegateId = Id + 11 }, cookies).Single()["EmailAddress"]);
                Assert.Equal("Eli Account", (string)Model(cookies)["delegatesViewModel"]["Delegates"].Single()["UserName"]);
                // Someone already a delegate is left out of the search.
                Assert.Empty(Api("SearchForDelegates", new { searchFor = "Eli Acc" }, cookies));
                // Eli's own page now offers to act as Dana.
                Assert.Contains("vems.showActAs = true;", _site.SignIn(Eli, new CookieContainer()));

                // The remove answers with the list that remains, which is empty.
                Assert.Empty(Api("AddRemoveDelegate", new { actionToTake = "Remove", delegateId = Id + 11 }, cookies));
                Assert.Contains("vems.showActAs = false;", _site.SignIn(Eli, new CookieContainer()));
            }
            finally
            {
                Execute("DELETE FROM sWebDelegate WHERE WebUserID = @Id + 10");
            }
        }

        [Fact]
        public void AUserSavesTheDefaultsOfATemplateTheyMayPersonalize()
        {
            var cookies = new CookieContainer();
            _site.SignIn(Dana, cookies);
            try
            {
                // Only template Id is listed. The fixture links it to Dana's template and allows
                // personalization for it.
                Assert.Equal(Id, (int)Model(cookies)["personalizationViewModel"]["Templates"].Single()["Id"]);
                JToken set = Api("GetTemplateDefaults", new { templateId = Id }, cookies);
                // The one location offered is the template's building, Account Hall.
                Assert.Equal("Account Hall", (string)set["LocationOptions"].Single()["Value"]);
                Assert.Equal(Id.ToString(), (string)set["TemplateDefaults"]["Location"]);
                // No options have been saved for Dana yet.
                Assert.Empty(set["UserOptions"]);

                // The web method answers with the plain JSON string "Template Defaults Saved".
                Assert.Equal("Template Defaults Saved", (string)Api("SaveTemplateDefaults", new { templateId = Id, userOptions = new { Location = Id.ToString(), Timezone = "5" } }, cookies));
                // Each option is stored as its own row under the user and template.
                Assert.Equal("5", Query("SELECT OptionValue FROM sWebUserOption WHERE WebUserID = @Id + 10 AND TemplateID = @Id AND OptionName = 'Timezone'"));
                Assert.Equal("5", (string)Api("GetTemplateDefaults", new { templateId = Id }, cookies)["UserOptions"]["Timezone"]);
            }
            finally
            {
                Execute("DELETE FROM sWebUserOption WHERE TemplateID = @Id");
            }
        }

        [Fact]
        public void AUserAddsAndRemovesFavouriteRoomsOfALocation()
        {
            var cookies = new CookieContainer();
            _site.SignIn(Dana, cookies);
            try
            {
                // The building the fixture links to the template is listed under its id.
                Assert.Contains(Model(cookies)["favoriteRoomsViewModel"]["Locations"], l => (string)l["Key"] == Id.ToString() && (string)l["Value"] == "Account Hall");
                JToken favorites = Api("GetFavoriteRooms", null, cookies);
                // ViewId 0 means Dana has no favourites view yet.
                Assert.Equal(0, (int)favorites["ViewId"]);
                // With no view, the search lists both rooms of the building, in code order.
                Assert.Equal(new[] { "A1", "A2" }, Api("SearchFavoriteRooms", new { viewId = 0, buildingId = Id }, cookies).Select(r => (string)r["Code"]));

                // Adding to view 0 creates the view. The id it returns is used for every later
                // call.
                favorites = Api("AddFavoriteRoom", new { viewId = 0, roomId = Id }, cookies);
                int viewId = (int)favorites["ViewId"];
                Assert.Equal("Account Room 1", (string)favorites["Rooms"].Single()["Description"]);
                Assert.Equal("A1", (string)Api("GetFavoriteRooms", null, cookies)["Rooms"].Single()["Code"]);
                // A room already in the view is left out of the search.
                Assert.Equal("A2", (string)Api("SearchFavoriteRooms", new { viewId, buildingId = Id }, cookies).Single()["Code"]);
                // Removing the only room leaves the view empty.
                Assert.Empty(Api("RemoveFavoriteRoom", new { viewId, roomId = Id }, cookies)["Rooms"]);
            }
            finally
            {
                // View rooms are deleted before the view they belong to.
                Execute("DELETE FROM sWebUserViewRoom WHERE RoomID IN (@Id, @Id + 1); DELETE FROM sWebUserView WHERE WebUserID = @Id + 10");
            }
        }

        /// <summary>
        /// The model the account page gives its script (jsonViewModel).
        /// </summary>
        private JObject Model(CookieContainer cookies)
        {
            Uri final;
            string page = _site.Get("AccountManagement.aspx", out final, cookies);
            // The greedy group runs to the last ";" on that line. If the model is missing, the
            // group is "" and JObject.Parse throws.
            return JObject.Parse(Regex.Match(page, "vems.accountManagementModel = (.*);").Groups[1].Value);
        }

        /// <summary>
        /// Posts the arguments as JSON to a web method of ServerApi.asmx, as the page's script does; gives the JSON in its answer.
        /// </summary>
        private JToken Api(string method, object arguments, CookieContainer cookies)
        {
            string answer = (string)_site.Api(method, arguments, cookies);
            // A null answer is passed on as null and not parsed.
            return answer == null ? null : JToken.Parse(answer);
        }

        internal static void Setting(string column, string key, string value)
        {
            // The column name is pasted into the SQL, while key and value are bound, so callers
            // pass only "Number" or "Text".
            TestData.Execute("UPDATE tblRegistry SET " + column + " = @Value WHERE KeyValue = @Key", "Key", key, "Value", value);
        }

        internal static void Execute(string sql)
        {
            TestData.Execute(sql, Values());
        }

        internal static string Query(string sql)
        {
            // Convert.ToString gives "" for a null result or a database null.
            return Convert.ToString(TestData.Scalar(sql, Values()));
        }

        private static object[] Values()
        {
            // Name and value pairs in turn, as TestData takes them.
            return new object[] { "Id", Id, "Dana", Dana, "Eli", Eli, "Guest", Guest, "Password", TestData.Password };
        }
    }
}
