// The request form (ClassicRequestForm.aspx?ProcessTemplateId=..) and its web methods (ServerApi.asmx) behind the
// licence check (a licensed copy on port 8181 with the request feature; guests allowed by
// Vems_AllowUnauthenticatedRequest, set while the copy starts and put back after): a signed-in user loads the form's
// data, sends a request with its answer and a service and ends on the thank-you page with its help text; a guest sends
// one on the guest template (-1) once the captcha is answered right; changing the area lists that area's buildings and
// the availability check marks the room booked at the requested time; an empty event name, an end before the start, an
// unanswered required question or terms not accepted get the page's message and store nothing; a template not the
// user's is refused, and the web methods serve only a form opened in the session; a template that excludes weekends
// gives the working day its cutoff reaches as the form's first date. On a copy without the request
// feature (port 8182) the form answers NoLicense.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class ClassicRequestSite : IDisposable
    {
        public readonly TestSite Site;

        public ClassicRequestSite()
        {
            object allow = TestData.Scalar("SELECT Number FROM tblRegistry WHERE KeyValue = 'Vems_AllowUnauthenticatedRequest'");
            TestData.Execute("UPDATE tblRegistry SET Number = 1 WHERE KeyValue = 'Vems_AllowUnauthenticatedRequest'");
            try
            {
                Site = new TestSite(8181, true, "VirtualEMS,VirtualRequestOnly");
            }
            finally
            {
                TestData.Execute("UPDATE tblRegistry SET Number = @Value WHERE KeyValue = 'Vems_AllowUnauthenticatedRequest'", "Value", Convert.ToInt32(allow));
            }
        }

        public void Dispose()
        {
            Site.Dispose();
        }
    }

    // Its site starts with settings set for it (guests' requests), which the other classes of this collection set or read too.
    [Collection("Settings at site start")]
    public class ClassicRequestTests : IClassFixture<ClassicRequestSite>
    {
        private const int Id = 818100;
        private const string Email = "classicrequest.user@example.org";
        private readonly TestSite _site;

        public ClassicRequestTests(ClassicRequestSite site)
        {
            _site = site.Site;
        }

        [Fact]
        public void ASignedInUserSendsARequestWithItsAnswerAndServiceAndEndsOnTheThankYouPage()
        {
            Cleanup(Id, Email);
            Setup(Id, Email);
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                string page = Open(Id, cookies);
                Assert.Contains("{\"EventTypeId\":" + Id + ",\"Description\":\"CR Test Meeting\"}", page);
                Assert.Contains("\"AreaList\":[{\"AreaId\":" + Id + ",\"Description\":\"CR North\"},{\"AreaId\":" + (Id + 1) + ",\"Description\":\"CR South\"}]", page);
                Assert.Contains("\"Description\":\"CR Hall\"", page);
                Assert.Contains("\"TermsAndConditions\":\"<p>Leave the room tidy.</p>\"", page);
                Assert.Contains("\"Prompt\":\"Department\"", page);
                Assert.Contains("\\\"ResourceDescription\\\":\\\"Coffee\\\"", page);
                Assert.Contains("\"CaptchaVisible\":false", page);

                JObject saved = Save(Id, cookies, Request("CR Test Budget Review", "09:00", "11:00"), "Finance", true, "", "");
                Assert.Equal("/WebRequestThankYou.aspx", (string)saved["Url"]);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblWebRequest w JOIN sWebUser u ON u.WebUserID = w.WebUserID WHERE u.EmailAddress = @Email"
                    + " AND w.EventName = 'CR Test Budget Review' AND w.StartTime = '2031-03-04 09:00' AND w.EndTime = '2031-03-04 11:00' AND w.BuildingID = @Id"
                    + " AND w.RoomID = @Id AND w.SetupCount = 12 AND w.GroupName = 'CR Group' AND w.StatusID = 3", Id, Email));
                int webRequestId = (int)saved["WebRequestId"];
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblWebRequestDate WHERE WebRequestID = @Id AND RequestDate = '2031-03-04'", webRequestId, Email));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblUDFAnswer WHERE ParentID = @Id AND ParentTypeID = -49 AND FieldValue = 'Finance'", webRequestId, Email));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblWebRequestServiceOrder o JOIN tblWebRequestServiceOrderDetail d ON d.ServiceOrderID = o.ID"
                    + " WHERE o.WebRequestID = @Id AND o.ServiceTypeID = " + Id + " AND d.ResourceID = " + Id + " AND d.Quantity = 12", webRequestId, Email));

                Uri final;
                string thanks = _site.Get((string)saved["Url"], out final, cookies);
                Assert.Equal("/WebRequestThankYou.aspx", final.AbsolutePath);
                Assert.Contains("Your request has been received and will now be processed.", thanks);
            }
            finally
            {
                Cleanup(Id, Email);
            }
        }

        [Fact]
        public void TheFirstDateOfATemplateThatExcludesWeekendsIsTheWorkingDayItsCutoffGives()
        {
            Cleanup(Id, Email);
            Setup(Id, Email);
            try
            {
                // The cutoff time has passed, so one more day counts; each step goes to the next working day.
                Execute("UPDATE tblWebTemplate SET UseMinDays = 1, MinUseCutoff = 1, MinCutoffTime = '1900-01-01 00:00' WHERE TemplateID = @Id;"
                    + "INSERT INTO tblWebTemplateParameter (TemplateID, ParameterName, ParameterValue) VALUES (@Id, 'VEMS_DatesExcludeWeekends', '1')", Id, Email);
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                DateTime expected = DateTime.Today;
                for (int days = 0; days < 5; days++)
                {
                    do
                    {
                        expected = expected.AddDays(1);
                    }
                    while (expected.DayOfWeek == DayOfWeek.Saturday || expected.DayOfWeek == DayOfWeek.Sunday);
                    Execute("UPDATE tblWebTemplate SET MinCutoffDays = " + days + " WHERE TemplateID = @Id", Id, Email);
                    Assert.Contains("\"MinDate\":\"" + expected.ToString("yyyy-MM-dd") + "\"", Open(Id, cookies));
                }
            }
            finally
            {
                Cleanup(Id, Email);
            }
        }

        [Fact]
        public void AGuestSendsARequestOnTheGuestTemplateOnceTheCaptchaIsAnsweredRight()
        {
            Cleanup(Id, Email);
            Setup(Id, Email);
            try
            {
                var cookies = new CookieContainer();
                string page = Open(-1, cookies);
                Assert.Contains("\"CaptchaVisible\":true", page);
                Match captcha = Regex.Match(page, "(\\d+) \\+ (\\d+) = <input type=\"text\" name=\"([^\"]+)\"");
                Assert.True(captcha.Success, page);
                int answer = int.Parse(captcha.Groups[1].Value) + int.Parse(captcha.Groups[2].Value);
                object request = Request("CR Test Guest Lecture", "14:00", "15:30");

                Assert.Equal("Enter Valid Code", (string)Save(-1, cookies, request, null, false, captcha.Groups[3].Value, (answer + 1).ToString())["Message"]);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM tblWebRequest WHERE EventName = 'CR Test Guest Lecture'", Id, Email));

                Assert.Equal("/WebRequestThankYou.aspx", (string)Save(-1, cookies, request, null, false, captcha.Groups[3].Value, answer.ToString())["Url"]);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblWebRequest WHERE EventName = 'CR Test Guest Lecture' AND WebUserID = -1 AND StartTime = '2031-03-04 14:00'", Id, Email));
            }
            finally
            {
                Cleanup(Id, Email);
            }
        }

        [Fact]
        public void TheAreaChangeListsItsBuildingsAndTheAvailabilityCheckMarksTheBookedRoom()
        {
            Cleanup(Id, Email);
            Setup(Id, Email);
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                Open(Id, cookies);

                var buildings = (JArray)Call("ClassicRequestAreaChange", new { templateId = Id, areaId = Id + 1 }, cookies)["Buildings"];
                Assert.Equal(Id + 1, (int)Assert.Single(buildings)["Id"]);
                Assert.Equal("CR House", (string)buildings[0]["Description"]);

                // Eastern time 9:00-10:00 is when the Elm Room is booked (14:00-15:00 GMT).
                JObject check = Call("ClassicRequestCheckAvailability", new { templateId = Id, request = JsonConvert.SerializeObject(Request("CR Test Check", "09:30", "10:30")), timezoneId = 2 }, cookies);
                Assert.Equal("Requested Room Available", (string)check["Message"]);
                var rooms = (JArray)check["Rooms"];
                Assert.Equal(2, rooms.Count);
                Assert.Contains(rooms, r => (int)r["Id"] == Id && (bool)r["Available"]);
                Assert.Contains(rooms, r => (int)r["Id"] == Id + 1 && !(bool)r["Available"]);

                check = Call("ClassicRequestCheckAvailability", new { templateId = Id, request = JsonConvert.SerializeObject(Request("CR Test Check", "10:00", "11:00")), timezoneId = 2 }, cookies);
                Assert.All((JArray)check["Rooms"], r => Assert.True((bool)r["Available"]));
            }
            finally
            {
                Cleanup(Id, Email);
            }
        }

        [Fact]
        public void AnEmptyEventNameAnEndBeforeTheStartAnUnansweredQuestionOrTermsNotAcceptedGetThePagesMessage()
        {
            Cleanup(Id, Email);
            Setup(Id, Email);
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                Open(Id, cookies);

                Assert.Equal("Event Name Is Required", (string)Save(Id, cookies, Request(" ", "09:00", "10:00"), "Finance", true, "", "")["Message"]);
                Assert.Equal("Reservation End Time Cannot Be Before Start Time", (string)Save(Id, cookies, Request("CR Test Late", "10:00", "09:00"), "Finance", true, "", "")["Message"]);
                Assert.Equal("Department Is Required", (string)Save(Id, cookies, Request("CR Test Late", "09:00", "10:00"), "", true, "", "")["Message"]);
                Assert.Equal("Agree To Terms", (string)Save(Id, cookies, Request("CR Test Late", "09:00", "10:00"), "Finance", false, "", "")["Message"]);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM tblWebRequest WHERE EventName LIKE 'CR Test%'", Id, Email));
            }
            finally
            {
                Cleanup(Id, Email);
            }
        }

        [Fact]
        public void ATemplateNotTheUsersIsRefusedAndTheMethodsServeOnlyAFormOpenedInTheSession()
        {
            Cleanup(Id, Email);
            Setup(Id, Email);
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                Uri final;
                string refused = _site.Get("ClassicRequestForm.aspx?ProcessTemplateId=1", out final, cookies);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("do not permit you to access", refused);

                Assert.Equal("Your Session Timed Out", (string)Save(Id, cookies, Request("CR Test Unopened", "09:00", "10:00"), "Finance", true, "", "")["Message"]);
                Assert.Equal("Your Session Timed Out", (string)Call("ClassicRequestAreaChange", new { templateId = Id, areaId = Id }, cookies)["Message"]);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM tblWebRequest WHERE EventName LIKE 'CR Test%'", Id, Email));
            }
            finally
            {
                Cleanup(Id, Email);
            }
        }

        private string Open(int templateId, CookieContainer cookies)
        {
            Uri final;
            string page = _site.Get("ClassicRequestForm.aspx?ProcessTemplateId=" + templateId, out final, cookies);
            Assert.True(final.AbsolutePath == "/ClassicRequestForm.aspx", page + _site.LoggedErrors);
            return page;
        }

        /// <summary>
        /// The form's request on 2031-03-04 in CR Hall's Oak Room, classroom setup, 12 attending.
        /// </summary>
        private static object Request(string eventName, string start, string end)
        {
            return new
            {
                Dates = new[] { "2031-03-04" }, Start = "2031-03-04T" + start + ":00", End = "2031-03-04T" + end + ":00", EventName = eventName, EventTypeId = Id,
                BuildingId = Id, RoomId = Id, SetupTypeId = Id, SetupCount = 12, GroupName = "CR Group", ContactName = "Cora Test", Phone = "555-0181", Fax = "", EmailAddress = Email
            };
        }

        /// <summary>
        /// Sends the request as the form does: the answer to the template's question (none on the guest template) and 12 coffees.
        /// </summary>
        private JObject Save(int templateId, CookieContainer cookies, object request, string department, bool termsAccepted, string captchaName, string captchaAnswer)
        {
            object udfs = department == null ? new object[0] : new object[] { new { Id, Prompt = "Department", Required = true, Answer = department } };
            object serviceOrders = new[] { new { CategoryId = Id, ServiceTypeId = Id, EstimatedCount = 12, ServiceOrderDetails = new[] { new { ResourceId = Id, Quantity = 12 } } } };
            return Call("SaveClassicRequest", new
            {
                templateId, request = JsonConvert.SerializeObject(request), udfs = JsonConvert.SerializeObject(udfs), serviceOrders = JsonConvert.SerializeObject(serviceOrders),
                termsAccepted, captchaName, captchaAnswer
            }, cookies);
        }

        /// <summary>
        /// Posts JSON to a web method of the site's script service as the page script does; gives its JSON answer.
        /// </summary>
        private JObject Call(string method, object args, CookieContainer cookies)
        {
            return JObject.Parse((string)_site.Api(method, args, cookies));
        }

        /// <summary>
        /// Two areas, a building in each (Eastern time), the Oak and Elm rooms in the first and a room in the second, all
        /// with a classroom setup; a request template (9:00-10:00, terms, a required question, a category with coffee)
        /// that has the three rooms and a user who may use it; the guest template has the first building's rooms; the Elm
        /// Room is booked on 2031-03-04 9:00-10:00.
        /// </summary>
        public static void Setup(int id, string email)
        {
            Execute("INSERT INTO tblArea (ID, Description) VALUES (@Id, 'CR North'), (@Id + 1, 'CR South');"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, AreaID, TimeZoneID) VALUES (@Id, 'CRH', 'CR Hall', @Id, 2), (@Id + 1, 'CRO', 'CR House', @Id + 1, 2);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'OAK', 'Oak Room'), (@Id + 1, @Id, 'ELM', 'Elm Room'), (@Id + 2, @Id + 1, 'PIER', 'Pier Room');"
                + "INSERT INTO tblSetupType (ID, Description) VALUES (@Id, 'CR Classroom');"
                + "INSERT INTO tblRoomSetup (RoomID, SetupTypeID, MinCapacity, Capacity) VALUES (@Id, @Id, 1, 20), (@Id + 1, @Id, 1, 30), (@Id + 2, @Id, 1, 40);"
                + "INSERT INTO tblEventType (ID, Description) VALUES (@Id, 'CR Test Meeting');"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID, StartTime, EndTime, TermsAndConditions, ServicesPossible) VALUES"
                + " (@Id, 'CR Request', 1, 2, '1900-01-01 09:00', '1900-01-01 10:00', '<p>Leave the room tidy.</p>', 1);"
                + "INSERT INTO tblRoomWebTemplate (RoomID, TemplateID) VALUES (@Id, @Id), (@Id + 1, @Id), (@Id + 2, @Id), (@Id, -1), (@Id + 1, -1);"
                + "INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'CR Users'); INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login');"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (@Id, @Id);"
                + "INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('CR User', @Email, @Password, 0, 1, @Id, 2);"
                + "INSERT INTO tblUDFDefinition (ID, Description, Prompt, FieldType, Required, Sequence, ParentTypeID) VALUES (@Id, 'CR Department', 'Department', 1, 1, 1, -49);"
                + "INSERT INTO tblWebTemplateUDF (TemplateID, UDFTypeID) VALUES (@Id, @Id);"
                + "INSERT INTO tblCategory (ID, Description) VALUES (@Id, 'CR Catering'); INSERT INTO tblCategoryGroup (ID, CategoryID, Description) VALUES (@Id, @Id, 'Drinks');"
                + "INSERT INTO tblResource (ID, CategoryID, CategoryGroupID, Description, Quantity) VALUES (@Id, @Id, @Id, 'Coffee', 100);"
                + "INSERT INTO tblServiceType (ID, Description) VALUES (@Id, 'CR Breakfast'); INSERT INTO tblCategoryService (CategoryID, ServiceTypeID) VALUES (@Id, @Id);"
                + "INSERT INTO tblWebTemplateCategory (TemplateID, CategoryID) VALUES (@Id, @Id);"
                + "INSERT INTO tblReservation (ID, EventName) VALUES (@Id, 'CR Booked');"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime) VALUES"
                + " (@Id, @Id, @Id + 1, 'CR Booked', 1, '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 09:00', '2031-03-04 10:00', '2031-03-04 14:00', '2031-03-04 15:00')", id, email);
        }

        public static void Cleanup(int id, string email)
        {
            Execute("DELETE d FROM tblWebRequestServiceOrderDetail d JOIN tblWebRequestServiceOrder o ON o.ID = d.ServiceOrderID JOIN tblWebRequest w ON w.ID = o.WebRequestID WHERE w.ContactEmail = @Email;"
                + "DELETE o FROM tblWebRequestServiceOrder o JOIN tblWebRequest w ON w.ID = o.WebRequestID WHERE w.ContactEmail = @Email;"
                + "DELETE a FROM tblUDFAnswer a JOIN tblWebRequest w ON w.ID = a.ParentID AND a.ParentTypeID = -49 WHERE w.ContactEmail = @Email;"
                + "DELETE d FROM tblWebRequestDate d JOIN tblWebRequest w ON w.ID = d.WebRequestID WHERE w.ContactEmail = @Email; DELETE FROM tblWebRequest WHERE ContactEmail = @Email;"
                + "DELETE FROM tblBooking WHERE ID = @Id; DELETE FROM tblReservation WHERE ID = @Id; DELETE FROM tblWebTemplateCategory WHERE CategoryID = @Id;"
                + "DELETE FROM tblCategoryService WHERE CategoryID = @Id; DELETE FROM tblServiceType WHERE ID = @Id; DELETE FROM tblResource WHERE ID = @Id;"
                + "DELETE FROM tblCategoryGroup WHERE ID = @Id; DELETE FROM tblCategory WHERE ID = @Id; DELETE FROM tblWebTemplateUDF WHERE UDFTypeID = @Id;"
                + "DELETE FROM tblUDFDefinition WHERE ID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email; DELETE FROM sSecurityTemplateProcessTemplate WHERE SecurityTemplateID = @Id;"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id;"
                + "DELETE FROM tblRoomWebTemplate WHERE RoomID IN (@Id, @Id + 1, @Id + 2); DELETE FROM tblRoomSetup WHERE RoomID IN (@Id, @Id + 1, @Id + 2);"
                + "DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1, @Id + 2); DELETE FROM tblBuilding WHERE ID IN (@Id, @Id + 1); DELETE FROM tblArea WHERE ID IN (@Id, @Id + 1);"
                + "DELETE FROM tblSetupType WHERE ID = @Id; DELETE FROM tblEventType WHERE ID = @Id; DELETE FROM tblWebTemplateParameter WHERE TemplateID = @Id;"
                + "DELETE FROM tblWebTemplate WHERE TemplateID = @Id", id, email);
        }

        private static int Count(string sql, int id, string email)
        {
            return Convert.ToInt32(TestData.Scalar(sql, "Id", id, "Email", email));
        }

        private static void Execute(string sql, int id, string email)
        {
            TestData.Execute(sql, "Id", id, "Email", email, "Password", TestData.Password);
        }
    }

    public class ClassicRequestNoLicenseSite : TestSite
    {
        // The copy's licence has the portal's feature but not the request feature (nor a reserve licence).
        public ClassicRequestNoLicenseSite() : base(8182, true, "VirtualEMS") { }
    }

    public class ClassicRequestNoLicenseTests : IClassFixture<ClassicRequestNoLicenseSite>
    {
        private const int Id = 818200;
        private const string Email = "classicrequest.nolicense@example.org";
        private readonly ClassicRequestNoLicenseSite _site;

        public ClassicRequestNoLicenseTests(ClassicRequestNoLicenseSite site)
        {
            _site = site;
        }

        [Fact]
        public void WithoutTheRequestFeatureTheFormAnswersNoLicense()
        {
            ClassicRequestTests.Cleanup(Id, Email);
            ClassicRequestTests.Setup(Id, Email);
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
                Uri final;
                string page = _site.Get("ClassicRequestForm.aspx?ProcessTemplateId=" + Id, out final, cookies);
                Assert.Equal("/ExpectedError.aspx", final.AbsolutePath);
                Assert.Contains("did not supply license", page);
            }
            finally
            {
                ClassicRequestTests.Cleanup(Id, Email);
            }
        }
    }
}
