// The campus (academic) side's library calls that no page of the portal makes, against MariaDB on data each test
// stores (ids 825000-825099): sign-in (CampusSecurity.Logon with the stored password encrypted on first use),
// the default domain term and its options, the campus user's options (001 PersonalizationUtility with
// CampusPersonalizer), location details, the academic scheduler's filters, data and domain rooms, holidays of a
// day and the image readers (FacilitiesDatabase 007, EmsConfigurationDb 008).
using System;
using System.Data;
using System.Security.Principal;
using System.Threading;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Personalization;
using Obbevo.Ems.Security;
using Obbevo.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class CampusHost
    {
        public readonly HostedRequest Request = HostedRequest.Create(8250);
    }

    public class CampusTests : IClassFixture<CampusHost>, IDisposable
    {
        private const int UserId = 825001, DomainId = 825001, FallTerm = 825001, SpringTerm = 825002, BuildingId = 825001;
        private const string Login = "campus825001", Password = "Campus825001!";
        // A 1x1 PNG.
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        private readonly IPrincipal _previous = Thread.CurrentPrincipal;
        private readonly HostedRequest _request;

        public CampusTests(CampusHost host)
        {
            _request = host.Request;
            Dispose();
            TestData.Execute("INSERT INTO sUser (UserID, UserName, UserNameInternal, Password, EmailAddress, TemplateID, TimeZoneID, DomainID, DefaultDomainTermID) " +
                "VALUES (@Id, 'Campus Tester', @Login, @Password, 'campus825001@campus.test', @Id, 2, @Id, @Id)", "Id", UserId, "Login", Login, "Password", Password);
            TestData.Execute("INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, '-307'), (@Id, '-308')", "Id", UserId);
            TestData.Execute("INSERT INTO sUserOption (UserID, OptionName, OptionValue) VALUES (@Id, 'CampusDefaultRoomDisplay', '0')", "Id", UserId);
            TestData.Execute("INSERT INTO tblDomainTerm (ID, DomainID, TermID, Description, Published, AllowEdit, SetPreferences, AvailableToUnits) VALUES " +
                "(@Fall, @Domain, 825011, 'Campus Fall', 0, 1, 1, 1), (@Spring, @Domain, 825012, 'Campus Spring', 1, 1, 1, 0)", "Fall", FallTerm, "Spring", SpringTerm, "Domain", DomainId);
            TestData.Execute("INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'CAMPUS-B', 'Campus Hall', 2)", "Id", BuildingId);
            TestData.Execute("INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description, SeqNo) VALUES (825001, @Id, 'C-101', 'Campus Lecture Room', 1), " +
                "(825002, @Id, 'C-102', 'Campus Seminar Room', 2), (825003, @Id, 'C-103', 'Campus Staff Room', 3)", "Id", BuildingId);
            TestData.Execute("INSERT INTO tblDomainRoom (DomainID, RoomID) VALUES (@Id, 825001), (@Id, 825002)", "Id", DomainId);
            TestData.Execute("INSERT INTO tblSetupType (ID, Description) VALUES (825001, 'Campus Lecture')");
            TestData.Execute("INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (825001, 825001, 10, 40)");
            TestData.Execute("INSERT INTO tblFeature (ID, Description) VALUES (825001, 'Campus Projector')");
            TestData.Execute("INSERT INTO tblRoomFeature (RoomID, FeatureID) VALUES (825001, 825001)");
            storeImage();
        }

        public void Dispose()
        {
            Thread.CurrentPrincipal = _previous;
            TestData.Execute("DELETE FROM sUser WHERE UserID = 825001; DELETE FROM sUserOption WHERE UserID = 825001; DELETE FROM sWebUserOption WHERE WebUserID = 825001;" +
                "DELETE FROM sSecurityTemplateRole WHERE TemplateID = 825001; DELETE FROM tblDomainTerm WHERE DomainID = 825001; DELETE FROM tblDomainRoom WHERE DomainID = 825001;" +
                "DELETE FROM tblBuilding WHERE ID = 825001; DELETE FROM tblRoom WHERE BuildingID = 825001; DELETE FROM tblSetupType WHERE ID = 825001;" +
                "DELETE FROM tblRoomSetup WHERE RoomID = 825001; DELETE FROM tblFeature WHERE ID = 825001; DELETE FROM tblRoomFeature WHERE RoomID = 825001;" +
                "DELETE FROM tblImage WHERE ID = 825001; DELETE FROM tblHoliday WHERE ID = 825001; DELETE FROM tblBooking WHERE ID = 825001; DELETE FROM tblReservation WHERE ID = 825001");
        }

        // The room's image (parent type -43), its bytes as a BLOB.
        private static void storeImage()
        {
            var db = Obbevo.Data.DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand("INSERT INTO tblImage (ID, ParentID, ParentTypeID, Description, BinaryData, IsImage, FileExtension) VALUES (825001, 825001, -43, 'Campus room photo', @Data, 1, 'png')");
            db.AddInParameter(cmd, "Data", DbType.Binary, Png);
            db.ExecuteNonQuery(cmd);
        }

        private static CampusIdentity signIn(string password)
        {
            var identity = new CampusIdentity();
            CampusSecurity.Logon(Login, 0, password, identity);
            return identity;
        }

        [Fact]
        public void SignInEncryptsTheClearPasswordAndLoadsTheUserTermRolesAndOptions()
        {
            // The stored clear-text password signs in once and is then kept encrypted.
            Assert.True(CampusSecurity.Logon(Login, Password));
            Assert.Equal(PasswordHelper.TripleDESEncrypt(Password), TestData.Scalar("SELECT Password FROM sUser WHERE UserID = 825001"));

            CampusIdentity identity = signIn(Password);
            Assert.Equal(LoginResult.LoginSuccess, identity.LoginResult);
            Assert.True(identity.IsAuthenticated);
            Assert.Equal(UserId, identity.UserId);
            Assert.Equal("Campus Tester", identity.Name);
            Assert.Equal(Login, identity.AuditName);
            Assert.Equal(DomainId, identity.DomainId);
            Assert.Equal(FallTerm, identity.DefaultDomainTermId);
            Assert.Equal(825011, identity.TermId);
            Assert.Equal("Campus Fall", identity.TermDescription);
            Assert.True(identity.AllowEdit && identity.CanSetPreferences && identity.TermAvailableToUnits);
            Assert.Equal("AcademicBook|AcademicBrowser", identity.Roles);
            Assert.Equal("0", identity.PersonalizationOptions["CampusDefaultRoomDisplay"]);

            Assert.Equal(LoginResult.InvalidPassword, signIn("wrong").LoginResult);
            var unknown = new CampusIdentity();
            CampusSecurity.Logon("campus825099", 0, Password, unknown);
            Assert.Equal(LoginResult.UserNotFound, unknown.LoginResult);

            // The identity's sign-in keeps a clear-text password encrypted too.
            TestData.Execute("UPDATE sUser SET Password = @Value WHERE UserID = 825001", "Value", Password);
            Assert.Equal(LoginResult.LoginSuccess, signIn(Password).LoginResult);
            Assert.Equal(PasswordHelper.TripleDESEncrypt(Password), TestData.Scalar("SELECT Password FROM sUser WHERE UserID = 825001"));
        }

        [Fact]
        public void ChangedDefaultDomainTermGivesItsOptions()
        {
            CampusIdentity identity = signIn(Password);
            CampusSecurity.UpdateDefaultDomainTerm(UserId, SpringTerm);
            CampusSecurity.SetDomainTermOptions(SpringTerm, identity);
            // A published term can be neither edited nor given preferences.
            Assert.True(identity.IsDomainTermPublished);
            Assert.False(identity.AllowEdit || identity.CanSetPreferences);
            Assert.Equal(SpringTerm, identity.DefaultDomainTermId);
            Assert.Equal(825012, identity.TermId);
            Assert.Equal("Campus Spring", signIn(Password).TermDescription);
        }

        [Fact]
        public void CampusUserOptionsAreReadAndSavedWithThePassword()
        {
            TestData.Execute("UPDATE sUser SET Password = @Value WHERE UserID = 825001", "Value", PasswordHelper.Encrypt(Password));
            Thread.CurrentPrincipal = new ObbevoPrincipal(signIn(Password));
            Assert.Equal(RoomDisplay.Code, CampusPersonalizer.DefaultRoomDisplay);

            var options = new PersonalizationUtility();
            options.SavePersonzalizationOption("CampusDefaultBuildingDisplay", "0");
            Assert.Equal(BuildingDisplay.Code, CampusPersonalizer.DefaultBuildingDisplay);
            Assert.Equal("0", TestData.Scalar("SELECT OptionValue FROM sUserOption WHERE UserID = 825001 AND OptionName = 'CampusDefaultBuildingDisplay'"));

            // A wrong old password keeps the password; the options are saved either way and read again.
            Assert.False(options.SavePersonzalizationOptions("<userOptions><userOption key=\"AcademicBookRoomDisplay\" value=\"0\" /></userOptions>", "wrong", "New825001!"));
            Assert.Equal(RoomDisplay.Code, CampusPersonalizer.AcademicBookRoomDisplay);
            Assert.True(options.SavePersonzalizationOptions("<userOptions><userOption key=\"CampusDefaultRoomDisplay\" value=\"1\" /></userOptions>", Password, "New825001!"));
            Assert.Equal(RoomDisplay.Description, CampusPersonalizer.DefaultRoomDisplay);
            Assert.Equal(PasswordHelper.Encrypt("New825001!"), TestData.Scalar("SELECT Password FROM sUser WHERE UserID = 825001"));
            Assert.Equal(0, Convert.ToInt32(TestData.Scalar("SELECT COUNT(*) FROM sWebUserOption WHERE WebUserID = 825001")));
        }

        [Fact]
        public void LocationDetailsGiveTheBuildingAndTheRoomWithSetupsFeaturesAndImages()
        {
            // The facilities calls encode their text for the request (EncodeText): they run in one.
            var building = (Building)_request.Run(() => FacilitiesDatabase.GetLocationDetails(BuildingId, 825001));
            Assert.Equal("CAMPUS-B", building.Code);
            Assert.Equal(2, building.TimezoneId);
            var room = (Room)building.Rooms[0];
            Assert.Equal("C-101", room.Code);
            Assert.Equal(40, room.SetupTypes[0].Capacity);
            Assert.Equal("Campus Lecture", room.SetupTypes[0].Description);
            Assert.Equal("Campus Projector", room.Features[0].Description);
            Assert.Equal(Png, (byte[])room.ImagesAndAttachments.Rows[0]["BinaryData"]);
            // By the room alone, the building is the room's.
            Assert.Equal(BuildingId, ((Building)_request.Run(() => FacilitiesDatabase.GetLocationDetails(-1, 825002))).Id);
        }

        [Fact]
        public void AcademicSchedulerShowsTheDomainsRoomsAndTheirBookings()
        {
            TestData.Execute("INSERT INTO tblReservation (ID, EventName) VALUES (825001, 'Campus Lecture')");
            TestData.Execute("INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) " +
                "VALUES (825001, 825001, 825002, 'Campus Lecture', 1, @Start, @End, @Start, @End, @Start, @End)", "Start", new DateTime(2031, 5, 6, 9, 0, 0), "End", new DateTime(2031, 5, 6, 10, 0, 0));
            var results = (object[])_request.Run(() =>
            {
                Thread.CurrentPrincipal = new ObbevoPrincipal(new CampusIdentity { DomainId = DomainId, TermId = 825011, DefaultDomainTermId = FallTerm });
                return new object[]
                {
                    FacilitiesDatabase.GetRoomsForBuilding(BuildingId), FacilitiesDatabase.AcademicBookFilters,
                    FacilitiesDatabase.GetAcademicBookData(new DateTime(2031, 5, 5), new DateTime(2031, 5, 12), -1, BuildingId),
                    FacilitiesDatabase.GetAcademicBookData(new DateTime(2031, 5, 5), new DateTime(2031, 5, 12), 825001)
                };
            });
            var rooms = (DataTable)results[0];
            Assert.Equal(new[] { "C-101", "C-102" }, new[] { rooms.Rows[0]["RoomCode"], rooms.Rows[1]["RoomCode"] });

            var filters = (DataSet)results[1];
            Assert.Equal("Campus Hall", filters.Tables[0].Rows[0]["BuildingDescription"]);
            Assert.Equal(2, filters.Tables[1].Rows.Count);
            Assert.Equal("Campus Fall", filters.Tables[2].Select("Selected = 1")[0]["Description"]);

            var week = (DataSet)results[2];
            Assert.Equal(2, week.Tables[0].Rows.Count);
            Assert.Equal(825002, Convert.ToInt32(week.Tables[1].Rows[0]["RoomId"]));
            var otherRoom = (DataSet)results[3];
            Assert.Equal("C-101", otherRoom.Tables[0].Rows[0]["RoomCode"]);
            Assert.Equal(0, otherRoom.Tables[1].Rows.Count);
        }

        [Fact]
        public void HolidaysOfADayAndOfTheBusinessDayControls()
        {
            TestData.Execute("INSERT INTO tblHoliday (ID, Date, Description, BuildingID) VALUES (825001, @Date, 'Campus Day', @Id)", "Date", new DateTime(2031, 5, 5), "Id", BuildingId);
            var results = (object[])_request.Run(() => new object[]
            {
                FacilitiesDatabase.GetHolidaysForDate(new DateTime(2031, 5, 5, 14, 0, 0)), FacilitiesDatabase.GetHolidaysForDate(new DateTime(2031, 5, 6)), EmsConfigurationDb.GetHolidays()
            });
            var holidays = (HolidaysCollection)results[0];
            Assert.Equal("Campus Day", Assert.Single(holidays).Description);
            Assert.Equal(BuildingId, holidays[0].BuildingId);
            Assert.Empty((HolidaysCollection)results[1]);
            Assert.Single(((DataTable)results[2]).Select("Id = 825001"));
        }

        [Fact]
        public void ImageReadersGiveTheStoredImage()
        {
            using (IDataReader reader = FacilitiesDatabase.GetImage(825001))
            {
                Assert.True(reader.Read());
                Assert.Equal(Png, (byte[])reader["BinaryData"]);
            }
            using (IDataReader reader = EmsConfigurationDb.GetImage(825001))
            {
                Assert.True(reader.Read());
                Assert.Equal(Png, (byte[])reader["BinaryData"]);
                Assert.Equal("png", reader["FileExtension"]);
            }
        }
    }
}
