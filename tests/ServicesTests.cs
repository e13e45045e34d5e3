// The service pages behind the licence check (a licensed copy on port 8212 with the reserve feature and the Catering
// resources feature): on a reservation of two bookings whose template offers a catering category (a resource with a
// minimum of 2, another needing a billing reference), a notes category and an outside-ordered category, the web user who
// made it adds catering with an amount and a note to both bookings (AddServices.aspx through ServerApi.AddServicesSave;
// an amount under the minimum and a missing billing reference get the page's messages), changes the amount on
// EditServices.aspx (its orders in their templates), cancels a category on CancelServices.aspx, edits the service-only
// booking on EditServiceOnlyBooking.aspx, reads the category availability and resource details popups, and orders through
// the outside ordering service (stubs/ExternalOrdering), whose order id ExternalServiceListener.aspx records on the booking;
// without the resources feature the service pages answer NoLicense (a second copy on port 8213).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    /// <summary>
    /// Fixture for ServicesTests. One copy serves every test of that class.
    /// </summary>
    public class ServicesSite : TestSite
    {
        // The reserve feature (VirtualEMS with counts) and a resources feature (Catering).
        public ServicesSite() : base(8212, true, "VirtualEMS,Catering", 9999) { }
    }

    /// <summary>
    /// Same port scheme but with only the reserve feature. It backs ServicesLicenceTests.
    /// </summary>
    public class ServicesUnlicensedSite : TestSite
    {
        public ServicesUnlicensedSite() : base(8213, true, "VirtualEMS") { }
    }

    // One after the other: both classes use the same rows. Apart from the other classes: a copy of the site that stops
    // while these run stops the ordering stand-in its start started.
    [CollectionDefinition("Services", DisableParallelization = true)]
    public class ServicesCollection
    {
    }

    /// <summary>
    /// Shares the Services collection with the licence tests, so their Setup and Cleanup on the
    /// same rows never run at the same time.
    /// </summary>
    [Collection("Services")]
    public class ServicesTests : IClassFixture<ServicesSite>
    {
        /// <summary>
        /// Base number for every seeded row: template, building, reservation, the bookings Id and
        /// Id + 1, rooms Id and Id + 1, categories Id to Id + 4, category groups Id and Id + 1, the
        /// service type Id, and resources Id to Id + 2.
        /// </summary>
        internal const int Id = 821200;
        /// <summary>
        /// The owner's sign-in name. Setup makes the reservation belong to this user.
        /// </summary>
        internal const string Email = "services.owner@example.org";
        private readonly ServicesSite _site;

        public ServicesTests(ServicesSite site)
        {
            _site = site;
        }

        [Fact]
        public void TheOwnerAddsCateringWithANoteToBothBookingsButNotUnderTheMinimumOrWithoutTheBillingReference()
        {
            Setup();
            try
            {
                // A fresh signed-in session for each test.
                var cookies = SignIn();
                JObject model = AddServicesModel(cookies);
                // The model lists both seeded bookings of the reservation.
                Assert.Equal(2, model["bookingList"].Count());

                // A notes line carries only an instruction and no resource (ResourceId 0). The
                // anonymous object is serialised as it stands by JArray.FromObject in Save.
                var note = new { CategoryId = Id + 1, CategoryTypeCode = "NOT", ServiceOrderDetails = new object[] { new { ResourceId = 0, SpecialInstructions = "By the window" } } };
                // One Sandwich Platter is under its minimum of 2. The save is refused with that
                // single message, and the valid note does not go through on its own.
                JObject saved = Save(cookies, model, "", Catering(Id, 1), note);
                Assert.Equal(new[] { "Add Services Min Quantity Violation" }, saved["messages"].Select(m => (string)m));
                // Resource Id + 2 lies in category Id + 4, which requires a billing reference, so
                // the empty reference is refused.
                saved = Save(cookies, model, "", Catering(Id + 2, 1));
                Assert.Equal(new[] { "Resource Requires Billing Ref" }, saved["messages"].Select(m => (string)m));
                // Neither refused save wrote a service order for either booking.
                Assert.Equal(0, Count("SELECT COUNT(*) FROM tblServiceOrder WHERE BookingID IN (@Id, @Id + 1)"));

                // Three platters meets the minimum of 2, so the same note now goes through with
                // it.
                saved = Save(cookies, model, "", Catering(Id, 3), note);
                // On failure, the whole answer is shown as the assertion message.
                Assert.True(saved["bookingList"] != null, saved.ToString());
                Assert.All(saved["bookingList"], b => Assert.Equal("Add Services Success", (string)b["Results"]));
                // Each save covers both selected bookings, so each one gets its own order lines.
                foreach (int booking in new[] { Id, Id + 1 })
                {
                    // Count returns the first value of the query, here the stored quantity, not a
                    // row count.
                    Assert.Equal(3, Count("SELECT d.Quantity FROM tblServiceOrder o JOIN tblServiceOrderDetail d ON d.ServiceOrderID = o.ID WHERE o.BookingID = @Booking AND d.ResourceID = @Id", booking));
                    // The note is stored once per booking.
                    Assert.Equal(1, Count("SELECT COUNT(*) FROM tblServiceOrder o JOIN tblServiceOrderDetail d ON d.ServiceOrderID = o.ID WHERE o.BookingID = @Booking AND d.SpecialInstructions = 'By the window'", booking));
                }
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheOwnerChangesTheAmountOnEditServicesButNotUnderTheMinimum()
        {
            Setup();
            try
            {
                var cookies = SignIn();
                // Saves three platters so booking Id has one detail line to edit.
                Save(cookies, AddServicesModel(cookies), "", Catering(Id, 3));
                // Count reads the detail line's ID, the only one on booking Id.
                int sod = Count("SELECT d.ID FROM tblServiceOrder o JOIN tblServiceOrderDetail d ON d.ServiceOrderID = o.ID WHERE o.BookingID = @Id");

                var query = new SiteQueryString(_site);
                query["BookingId"] = Id.ToString();
                Uri final;
                // The booking goes in the encrypted query string, as the page expects.
                string page = _site.Get("EditServices.aspx?" + query.EncryptedString, out final, cookies);
                // On failure, the page and the site's logged errors are shown.
                Assert.True(final.AbsolutePath == "/EditServices.aspx", page + _site.LoggedErrors);
                // The page offers an edit action for that detail line.
                Assert.Contains("return editSod(" + sod + ");", page);
                Assert.Contains("Sandwich Platter", page);

                // The line's data gives the ChangeCounter the update has to send back.
                JObject line = JObject.Parse(Api("EditServicesSodData", new { sodId = sod }, cookies));
                // The same counter goes with both updates below. The second update succeeds after
                // the first is refused.
                int changeCounter = (int)line["sod"][0]["ChangeCounter"];
                // A quantity of 1 is under the minimum of 2, so the page's message comes back and
                // nothing changes.
                JObject answer = JObject.Parse(Api("EditServicesUpdateSod", new { bookingId = Id, sodId = sod, quantity = 1, specialInstructions = "", changeCounter, resourceItemIds = new int[0] }, cookies));
                Assert.Equal("Add Services Min Quantity Violation", (string)answer["messages"][0]);
                // Seven is accepted, and the answer carries no messages.
                answer = JObject.Parse(Api("EditServicesUpdateSod", new { bookingId = Id, sodId = sod, quantity = 7, specialInstructions = "No nuts", changeCounter, resourceItemIds = new int[0] }, cookies));
                Assert.Empty(answer["messages"]);
                // Count binds its second argument as @Booking, so here it holds the detail line's
                // ID.
                Assert.Equal(7, Count("SELECT Quantity FROM tblServiceOrderDetail WHERE ID = @Booking", sod));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheOwnerCancelsTheCateringOfOneBooking()
        {
            Setup();
            try
            {
                var cookies = SignIn();
                // Adds catering to both bookings, giving each booking its own order.
                Save(cookies, AddServicesModel(cookies), "", Catering(Id, 3));
                // The cancel page takes the reservation and template in one encrypted query
                // string.
                string link = "CancelServices.aspx?" + Query(("ReservationId", Id), ("ProcessTemplateId", Id));
                Uri final;
                string page = _site.Get(link, out final, cookies);
                Assert.True(final.AbsolutePath == "/CancelServices.aspx", page + _site.LoggedErrors);
                // The catering category is offered for cancelling.
                Assert.Contains("\"Value\":\"Catering\"", page);

                // The orders for the catering category list both bookings' orders.
                string orders = _site.Callback(link, page, cookies, "\"router\":\"getServiceOrders\",\"categoryId\":" + Id);
                // so is booking Id's order, the one about to be cancelled.
                int so = Count("SELECT ID FROM tblServiceOrder WHERE BookingID = @Id");
                Assert.Contains("\"ServiceOrderId\":" + so, orders);
                Assert.Contains("\"ServiceOrderId\":" + Count("SELECT ID FROM tblServiceOrder WHERE BookingID = @Id + 1"), orders);
                // Only that one order ID is sent. The IDs travel as a string.
                string cancelled = _site.Callback(link, page, cookies, "\"router\":\"cancelServiceOrders\",\"serviceOrderIds\":\"" + so + "\"");
                // A successful cancel answers with the summary address.
                Assert.Contains("ReservationSummary.aspx?data=", cancelled);
                // Only the chosen order is marked cancelled. The other booking's order stays 0.
                Assert.Equal(1, Count("SELECT Cancelled FROM tblServiceOrder WHERE ID = @Booking", so));
                Assert.Equal(0, Count("SELECT Cancelled FROM tblServiceOrder WHERE BookingID = @Id + 1"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheOwnerEditsTheServiceOnlyBookingButNotOnceItChanged()
        {
            Setup();
            try
            {
                var cookies = SignIn();
                // The page takes the booking, its reservation and the template in one encrypted
                // query string.
                string link = "EditServiceOnlyBooking.aspx?" + Query(("BookingId", Id), ("ReservationId", Id), ("ProcessTemplateId", Id));
                Uri final;
                string page = _site.Get(link, out final, cookies);
                Assert.True(final.AbsolutePath == "/EditServiceOnlyBooking.aspx", page + _site.LoggedErrors);
                // The page shows the seeded booking's event name.
                Assert.Contains("\"EventName\":\"Board Lunch\"", page);

                // Moves the event half an hour later on the same day, with a new name and 20
                // people. eventTypeId 0 is sent as it stands.
                string save = "\"router\":\"save\",\"eventName\":\"Board Lunch (moved)\",\"eventTypeId\":0,\"setupCount\":20,\"eventStart\":\"2031-05-06 12:30\",\"eventEnd\":\"2031-05-06 14:00\"";
                Assert.Contains("ReservationSummary.aspx?data=", _site.Callback(link, page, cookies, save));
                // The booking now has the new name, start and setup count.
                Assert.Equal(20, Count("SELECT SetupCount FROM tblBooking WHERE ID = @Id AND EventName = 'Board Lunch (moved)' AND TimeEventStart = '2031-05-06 12:30'"));
                // The stored GMT start moved by the same 30 minutes as the event start.
                Assert.Equal(30, Count("SELECT TIMESTAMPDIFF(MINUTE, '2031-05-06 12:00', GMTStartTime) FROM tblBooking WHERE ID = @Id"));

                // The page read the booking before it changed: the same save again is refused.
                string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
                // The second save asks for 25 people.
                string refused = _site.PostBack(link, page, cookies, new Dictionary<string, string>
                    { { "__CALLBACKID", "__Page" }, { "__CALLBACKPARAM", "{" + save.Replace("\"setupCount\":20", "\"setupCount\":25") + ",\"obbevoCSRFToken\":\"" + token + "\"}" } });
                // The refused save answers with the page's update message.
                Assert.Contains("Edit Booking Update Unsuccessful", refused);
                // The count stays at the 20 of the first save.
                Assert.Equal(20, Count("SELECT SetupCount FROM tblBooking WHERE ID = @Id"));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheCategoryAvailabilityAndResourceDetailsPopupsShowTheirCategoriesAndResource()
        {
            Setup();
            try
            {
                var cookies = SignIn();
                Uri final;
                // The popup takes the template and reservation in an encrypted query string.
                string page = _site.Get("CategoryAvailability.aspx?" + Query(("ProcessTemplateId", Id), ("ReservationId", Id)), out final, cookies);
                Assert.True(final.AbsolutePath == "/CategoryAvailability.aspx", page + _site.LoggedErrors);
                // Lists the catering category, the outside-ordered category and the building
                // linked to catering through tblCategoryBuilding.
                Assert.Contains("Catering", page);
                Assert.Contains("Deli Delivery", page);
                Assert.Contains("Service Hall", page);
                // The catering category links to its building list by the building's ID.
                Assert.Contains("return showBuildings(" + Id + ");", page);

                // ShowPricing 1 shows the price and the minimum quantity of resource Id.
                page = _site.Get("ResourceDetails.aspx?" + Query(("ResourceId", Id), ("ShowPricing", 1)), out final, cookies);
                Assert.True(final.AbsolutePath == "/ResourceDetails.aspx", page + _site.LoggedErrors);
                Assert.Contains("Sandwich Platter", page);
                Assert.Contains("45.00", page);
                // The minimum of 2 appears as the full content of an element.
                Assert.Contains(">2<", page);
                // With ShowPricing 0 the same resource is shown without its price.
                Assert.DoesNotContain("45.00", _site.Get("ResourceDetails.aspx?" + Query(("ResourceId", Id), ("ShowPricing", 0)), out final, cookies));
            }
            finally
            {
                Cleanup();
            }
        }

        [Fact]
        public void TheOwnerOrdersThroughTheOutsideServiceAndChangesTheOrderAndTheBookingRecordsItsOrderId()
        {
            Setup();
            // Stays null unless OrderingStandIn gives a process, so finally only stops what it was
            // handed.
            Process standIn = null;
            try
            {
                standIn = OrderingStandIn();
                var cookies = SignIn();
                // Category Id + 3 is the outside-ordered one. sodId 0 and a null orderId ask for a
                // new order.
                var order = new { reservationId = Id, processTemplateId = Id, bookingId = Id, categoryId = Id + 3, sodId = 0, orderId = (string)null };
                // The answer holds the outside service's form: an action address and hidden fields
                // as HTML.
                JObject form = JObject.Parse(Api("ExternalServiceOrder", order, cookies));
                // Each name and value pair of the markup becomes a form field, HTML-decoded.
                // ToDictionary throws if a name repeats.
                var fields = Regex.Matches((string)form["fields"], "name=\"([^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                // The form carries the reservation's event name to the outside service.
                Assert.Equal("Board Lunch", fields["eventName"]);
                string orderId;
                // Send posts the form to the outside service. PostBack then posts its answer to
                // the site's listener and reads the order ID shown.
                Uri final = PostBack(Send((string)form["action"], fields, cookies), cookies, out orderId);
                // The listener ends on the add-services page.
                Assert.True(final.AbsolutePath == "/AddServices.aspx", final + _site.LoggedErrors);
                // The order ID is recorded as the external reference of a detail line in the
                // outside category on booking Id. Count reads that line's ID.
                int sod = Count("SELECT d.ID FROM tblServiceOrder o JOIN tblServiceOrderDetail d ON d.ServiceOrderID = o.ID WHERE o.BookingID = @Id AND o.CategoryID = @Id + 3 AND d.ExternalReference = '" + orderId + "'");

                // Passing the line and its order ID asks to change the order. This time the answer
                // holds a url instead of a form.
                JObject change = JObject.Parse(Api("ExternalServiceOrder", new { reservationId = Id, processTemplateId = Id, bookingId = Id, categoryId = Id + 3, sodId = sod, orderId }, cookies));
                string changedId;
                // Send with no fields does a GET of that url.
                final = PostBack(Send((string)change["url"], null, cookies), cookies, out changedId);
                Assert.True(final.AbsolutePath == "/AddServices.aspx", final + _site.LoggedErrors);
                // The change gives a new order ID.
                Assert.NotEqual(orderId, changedId);
                // The same detail line now carries the new ID, both as its reference and in its
                // instructions.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM tblServiceOrderDetail WHERE ID = @Booking AND ExternalReference = '" + changedId + "' AND SpecialInstructions = 'OrderId: " + changedId + "'", sod));
            }
            finally
            {
                // Only a process handed back by OrderingStandIn is stopped.
                if (standIn != null)
                {
                    standIn.Kill();
                    standIn.Dispose();
                }
                Cleanup();
            }
        }

        private CookieContainer SignIn()
        {
            var cookies = new CookieContainer();
            // The sign-in answer must carry the authenticated flag before any page is opened.
            Assert.Contains("vems.isAuthd = true;", _site.SignIn(Email, cookies));
            return cookies;
        }

        /// <summary>
        /// Encrypts the given keys and numbers with this copy's query string.
        /// </summary>
        private string Query(params (string Key, int Value)[] values)
        {
            var query = new SiteQueryString(_site);
            foreach (var value in values)
                query[value.Key] = value.Value.ToString();
            return query.EncryptedString;
        }

        /// <summary>
        /// The add-services page's model (its jsonViewModel) for the reservation.
        /// </summary>
        private JObject AddServicesModel(CookieContainer cookies)
        {
            Uri final;
            // The model is read from the page reached for the reservation and template.
            string page = _site.Get("AddServices.aspx?" + Query(("ReservationId", Id), ("ProcessTemplateId", Id)), out final, cookies);
            Assert.True(final.AbsolutePath == "/AddServices.aspx", page + _site.LoggedErrors);
            // The model is the JSON argument of a call ending in "})({...});". Greedy .* without
            // Singleline takes the longest match on one line. No match gives an empty string,
            // which makes JObject.Parse throw.
            return JObject.Parse(Regex.Match(page, @"\}\)\((\{.*\})\);").Groups[1].Value);
        }

        /// <summary>
        /// Builds one catering order line for the resource and quantity, in a fixed one-hour
        /// window.
        /// </summary>
        private static object Catering(int resourceId, int quantity)
        {
            // Resource Id + 2 belongs to category Id + 4, which needs a billing reference. Every
            // other resource is sent under catering category Id.
            int category = resourceId == Id + 2 ? Id + 4 : Id;
            return new { CategoryId = category, CategoryTypeCode = "CAT", ServiceTypeId = Id, TimeStart = "2031-05-06T12:00:00", TimeEnd = "2031-05-06T13:00:00",
                ServiceOrderDetails = new object[] { new { ResourceId = resourceId, Quantity = quantity } } };
        }

        /// <summary>
        /// Sends the model with the service orders for both bookings to ServerApi.AddServicesSave, as the page's Save does.
        /// </summary>
        private JObject Save(CookieContainer cookies, JObject model, string billingReference, params object[] serviceOrders)
        {
            // The model is changed in place, so each call overwrites the three members set by the
            // previous save on the same model.
            model["serviceOrders"] = JArray.FromObject(serviceOrders);
            // Both bookings are selected, so each order line applies to each of them.
            model["selectedBookingIds"] = new JArray(Id, Id + 1);
            model["billingReference"] = billingReference;
            // The model goes as a string inside the arguments, not as a nested object.
            return JObject.Parse(Api("AddServicesSave", new { model = model.ToString() }, cookies));
        }

        /// <summary>
        /// Posts JSON to a ServerApi web method as the page scripts do; gives its answer (the "d" of the reply).
        /// </summary>
        private string Api(string method, object args, CookieContainer cookies)
        {
            // The reply's payload is a string that the callers parse as JSON.
            return (string)_site.Api(method, args, cookies);
        }

        /// <summary>
        /// Posts a form (or, with no fields, gets an address) as the browser does; gives the page.
        /// </summary>
        private static string Send(string url, Dictionary<string, string> fields, CookieContainer cookies)
        {
            // The shared container keeps the outside service's cookies next to the site's.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            if (fields != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The form is sent urlencoded, with each key and value escaped.
                byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            // GetResponse throws on an error status, so a failing page stops the test here.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// The outside service's answer page posted back as the browser does (its form: the Response field to the
        /// portal's listener); gives where it ends and the order id the page shows.
        /// </summary>
        private Uri PostBack(string answer, CookieContainer cookies, out string orderId)
        {
            // The order ID comes from the element with that id. An empty value fails with the
            // whole page shown.
            orderId = Regex.Match(answer, "<b id=\"order-id\">([^<]*)</b>").Groups[1].Value;
            Assert.False(string.IsNullOrEmpty(orderId), answer);
            // The action is HTML-decoded, as an attribute may hold encoded characters such as
            // &amp;.
            string action = WebUtility.HtmlDecode(Regex.Match(answer, "action=\"([^\"]*)\"").Groups[1].Value);
            // Only the Response field is taken from the answer page's form.
            var fields = new Dictionary<string, string> { { "Response", WebUtility.HtmlDecode(Regex.Match(answer, "name=\"Response\" value=\"([^\"]*)\"").Groups[1].Value) } };
            var request = (HttpWebRequest)WebRequest.Create(action);
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The body carries just that one field, escaped.
            byte[] body = Encoding.UTF8.GetBytes("Response=" + Uri.EscapeDataString(fields["Response"]));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            // ResponseUri is the address after any redirects, which is where the listener leaves
            // the browser.
            using (var response = (HttpWebResponse)request.GetResponse())
                return response.ResponseUri;
        }

        /// <summary>
        /// The ordering stand-in on the port of the provider's addCallAction: the site's start may have started it; if
        /// nothing answers there, this test starts its own (and gives it, to be stopped).
        /// </summary>
        private Process OrderingStandIn()
        {
            string config = Path.Combine(_site.SiteFolder, "web.config");
            // The port comes from the addCallAction address in the copy's web.config. With no
            // match, the empty string makes int.Parse throw.
            int port = int.Parse(Regex.Match(File.ReadAllText(config), "addCallAction=\"http://127.0.0.1:(\\d+)").Groups[1].Value);
            return TestSite.StandIn("stubs/ExternalOrdering/bin/Debug/net48/ExternalOrdering.exe", port, "--config " + config);
        }

        /// <summary>
        /// The owner, template Id (categories Id catering, Id + 1 notes, Id + 2 attendees, Id + 3 ordered outside, Id + 4
        /// needing a billing reference), building Id with rooms Id and Id + 1, reservation Id with bookings Id and Id + 1,
        /// resources Id (minimum 2), Id + 1 and Id + 2 (its category needs a billing reference).
        /// </summary>
        internal static void Setup()
        {
            // Clears first, so leftovers from an aborted run do not collide with the fixed IDs.
            Cleanup();
            // The reservation takes its WebUserID from the owner inserted first, which is what
            // makes this user its owner. Each booking runs 12:00 to 13:30 on consecutive days.
            // Category Id + 3 is the outside-ordered one, Id + 4 needs a billing reference, and
            // resource Id has a minimum of 2.
            Execute("INSERT INTO sWebUser (UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID) VALUES ('Services Owner', @Email, @Password, 0, 1, 1, 1);"
                + "INSERT INTO tblWebTemplate (TemplateID, MenuText, Mode, TimeZoneID, ServicesPossible, RequestStatusID, ReserveStatusID, ConflictStatusID, CancelStatusID, "
                + "EventTypeID, BuildingID, FeatureID, HostEventTypeID, DefaultSetupTypeID, MaxDate, MinDate, MinCutoffTime) VALUES (@Id, 'Services', 3, 1, 1, 3, 1, 1, 4, 0, 0, 0, 0, 0, '2099-12-31', '2000-01-01', '1900-01-01');"
                + "INSERT INTO sSecurityTemplateProcessTemplate (SecurityTemplateID, ProcessTemplateID) VALUES (1, @Id);"
                + "INSERT INTO tblBuilding (ID, BuildingCode, Description, TimeZoneID) VALUES (@Id, 'SVC', 'Service Hall', 1);"
                + "INSERT INTO tblRoom (ID, BuildingID, RoomCode, Description) VALUES (@Id, @Id, 'SV1', 'Oak Room'), (@Id + 1, @Id, 'SV2', 'Elm Room');"
                + "INSERT INTO tblReservation (ID, EventName, WebUserID, WebTemplateID) SELECT @Id, 'Board Lunch', WebUserID, @Id FROM sWebUser WHERE EmailAddress = @Email;"
                + "INSERT INTO tblBooking (ID, ReservationID, RoomID, EventName, StatusID, TimeEventStart, TimeEventEnd, TimeBookingStart, TimeBookingEnd, GMTStartTime, GMTEndTime, SetupCount) VALUES "
                + "(@Id, @Id, @Id, 'Board Lunch', 1, '2031-05-06 12:00', '2031-05-06 13:30', '2031-05-06 12:00', '2031-05-06 13:30', '2031-05-06 12:00', '2031-05-06 13:30', 12),"
                + "(@Id + 1, @Id, @Id + 1, 'Board Lunch', 1, '2031-05-07 12:00', '2031-05-07 13:30', '2031-05-07 12:00', '2031-05-07 13:30', '2031-05-07 12:00', '2031-05-07 13:30', 12);"
                + "INSERT INTO tblCategory (ID, Description, ResourceCategoryTypeCode, ShowPricing, WebSequence, BillingReferenceRequired, ExternalService, ExternalServiceProvider) VALUES "
                + "(@Id, 'Catering', 'CAT', 1, 1, 0, 0, NULL), (@Id + 1, 'Notes', 'NOT', 0, 2, 0, 0, NULL), (@Id + 2, 'Attendees', 'ATT', 0, 3, 0, 0, NULL),"
                + "(@Id + 3, 'Deli Delivery', 'CAT', 0, 4, 0, 1, 'SeamlessWebProvider'), (@Id + 4, 'Audio Visual', 'CAT', 0, 5, 1, 0, NULL);"
                + "INSERT INTO tblWebTemplateCategory (TemplateID, CategoryID) VALUES (@Id, @Id), (@Id, @Id + 1), (@Id, @Id + 2), (@Id, @Id + 3), (@Id, @Id + 4);"
                + "INSERT INTO tblCategoryBuilding (CategoryID, BuildingID) VALUES (@Id, @Id);"
                + "INSERT INTO tblCategoryGroup (ID, CategoryID, Description, WebSequence) VALUES (@Id, @Id, 'Lunch', 1), (@Id + 1, @Id + 4, 'Equipment', 1);"
                + "INSERT INTO tblServiceType (ID, Description) VALUES (@Id, 'Buffet');"
                + "INSERT INTO tblCategoryService (CategoryID, ServiceTypeID) VALUES (@Id, @Id);"
                + "INSERT INTO tblResource (ID, CategoryID, CategoryGroupID, Description, Price, MinQuantity, Serves, WebSequence) VALUES "
                + "(@Id, @Id, @Id, 'Sandwich Platter', 45.00, 2, 10, 1), (@Id + 1, @Id, @Id, 'Coffee Service', 3.50, 0, 1, 2), (@Id + 2, @Id + 4, @Id + 1, 'Projector', 25.00, 0, 0, 1)");
        }

        /// <summary>
        /// Order rows get generated IDs, so they are deleted through joins on the two bookings,
        /// with the deepest rows first. The method is internal so the licence tests can use it.
        /// </summary>
        internal static void Cleanup()
        {
            Execute("DELETE x FROM tblServiceOrderDetailItem x JOIN tblServiceOrderDetail d ON d.ID = x.ServiceOrderDetailID JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID WHERE o.BookingID IN (@Id, @Id + 1);"
                + "DELETE a FROM tblUDFAnswer a JOIN tblServiceOrder o ON o.ID = a.ParentID WHERE a.ParentTypeID = -46 AND o.BookingID IN (@Id, @Id + 1);"
                + "DELETE d FROM tblServiceOrderDetail d JOIN tblServiceOrder o ON o.ID = d.ServiceOrderID WHERE o.BookingID IN (@Id, @Id + 1);"
                + "DELETE FROM tblServiceOrder WHERE BookingID IN (@Id, @Id + 1); DELETE FROM tblBooking WHERE ID IN (@Id, @Id + 1); DELETE FROM tblReservation WHERE ID = @Id;"
                + "DELETE FROM tblRoom WHERE ID IN (@Id, @Id + 1); DELETE FROM tblBuilding WHERE ID = @Id; DELETE FROM tblResource WHERE ID BETWEEN @Id AND @Id + 2;"
                + "DELETE FROM tblCategoryService WHERE CategoryID = @Id; DELETE FROM tblServiceType WHERE ID = @Id; DELETE FROM tblCategoryGroup WHERE ID IN (@Id, @Id + 1);"
                + "DELETE FROM tblCategoryBuilding WHERE CategoryID = @Id; DELETE FROM tblWebTemplateCategory WHERE TemplateID = @Id; DELETE FROM tblCategory WHERE ID BETWEEN @Id AND @Id + 4;"
                + "DELETE FROM sSecurityTemplateProcessTemplate WHERE ProcessTemplateID = @Id; DELETE FROM tblWebTemplate WHERE TemplateID = @Id; DELETE FROM sWebUser WHERE EmailAddress = @Email");
        }

        /// <summary>
        /// Binds Id, Email and Password for every statement.
        /// </summary>
        private static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Email", Email, "Password", TestData.Password);
        }

        private static int Count(string sql, int booking = 0)
        {
            return Convert.ToInt32(TestData.Scalar(sql, "Id", Id, "Booking", booking));
        }
    }

    /// <summary>
    /// In the same collection as ServicesTests, so it never runs alongside it on the shared rows.
    /// </summary>
    [Collection("Services")]
    public class ServicesLicenceTests : IClassFixture<ServicesUnlicensedSite>
    {
        private readonly ServicesUnlicensedSite _site;

        public ServicesLicenceTests(ServicesUnlicensedSite site)
        {
            _site = site;
        }

        [Fact]
        public void WithoutTheResourcesOrReserveFeatureTheServicePagesAnswerNoLicense()
        {
            // Seeds the same rows as ServicesTests, so the pages have a real reservation to
            // refuse.
            ServicesTests.Setup();
            try
            {
                var cookies = new CookieContainer();
                Assert.Contains("vems.isAuthd = true;", _site.SignIn(ServicesTests.Email, cookies));
                var query = new SiteQueryString(_site);
                // The chained assignment sets all three keys to the same Id.
                query["BookingId"] = query["ReservationId"] = query["ProcessTemplateId"] = ServicesTests.Id.ToString();
                string encrypted = query.EncryptedString;
                // Every service page checked must refuse on this copy.
                foreach (string page in new[] { "EditServices.aspx", "CancelServices.aspx", "CategoryAvailability.aspx", "EditServiceOnlyBooking.aspx" })
                {
                    Uri final;
                    string answer = _site.Get(page + "?" + encrypted, out final, cookies);
                    // On failure the message names the page and where it ended.
                    Assert.True(final.AbsolutePath == "/ExpectedError.aspx", page + ": " + final);
                    // Matched without regard to case.
                    Assert.Contains("license", answer, StringComparison.OrdinalIgnoreCase);
                }
            }
            finally
            {
                // Removes the shared rows whatever the outcome.
                ServicesTests.Cleanup();
            }
        }
    }
}
