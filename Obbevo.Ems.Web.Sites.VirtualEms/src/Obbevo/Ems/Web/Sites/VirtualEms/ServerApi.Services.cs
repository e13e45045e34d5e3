namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Web.Services;
    using Newtonsoft.Json;
    using Obbevo.Core;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
    using Obbevo.Providers.ServiceOrders;
    using Obbevo.Web.Core;
    using Resources;

    /// <summary>
    /// The web methods of the service pages (AddServices.aspx, EditServices.aspx): each answers JSON from the
    /// service order data methods, for the signed-in user.
    /// </summary>
    public partial class ServerApi
    {
        #region Add services

        /// <summary>
        /// Adds the page's service orders (AddServicesModel.ServiceOrders; attendee categories' lines are its attendees)
        /// to each booking chosen, with the billing reference and PO number given; answers the model with each booking's
        /// result, or with the page's messages (nothing saved) when a quantity is under its resource's minimum or a
        /// category or resource asks for a billing reference or PO number that is not given.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddServicesSave(string model)
        {
            VirtualIdentity user = servicesUser();
            AddServicesModel page = JsonConvert.DeserializeObject<AddServicesModel>(model);
            var messages = new List<string>();
            List<ResourceModel> resources = page.Services.AvailableCategories.SelectMany(c => c.CategoryGroups).SelectMany(g => g.Resources).ToList();
            foreach (ServiceOrder so in page.ServiceOrders)
            {
                CategoryModel category = page.Services.AvailableCategories.First(c => c.CategoryId == so.CategoryId);
                requiredReference(messages, category.BillingReferenceRequired, page.BillingReference, Messages.ResourceRequiresBillingRef, category.CategoryDescription);
                requiredReference(messages, category.PONumberRequired, page.PoNumber, Messages.ResourceRequiresPONumber, category.CategoryDescription);
                foreach (ServiceOrderDetail sod in so.ServiceOrderDetails)
                {
                    ResourceModel resource = resources.FirstOrDefault(r => r.ResourceId == sod.ResourceId);
                    if (resource == null)
                        continue;
                    if (sod.Quantity < resource.MinQuantity)
                        messages.Add(string.Format(CultureInfo.CurrentCulture, Messages.AddServicesMinQuantityViolation, resource.ResourceDescription, resource.MinQuantity));
                    requiredReference(messages, resource.BillingReferenceRequired, page.BillingReference, Messages.ResourceRequiresBillingRef, resource.ResourceDescription);
                    requiredReference(messages, resource.PONumberRequired, page.PoNumber, Messages.ResourceRequiresPONumber, resource.ResourceDescription);
                }
            }
            if (messages.Count > 0)
                return JsonConvert.SerializeObject(new { messages = messages.Distinct() });

            var orders = new ServiceOrdersCollection(page.ServiceOrders.Where(so => so.CategoryTypeCode != CategoryTypeCodes.ATT).ToList());
            foreach (AddServicesBooking booking in page.BookingList.Where(b => page.SelectedBookingIds.Contains(b.Id)))
            {
                var bookings = new BookingsCollection<Booking> { new Booking(booking.Id) };
                UpdateSoResult result = orders.Count == 0 ? new UpdateSoResult() : ServiceOrdersDatabase.AddSoAndSodToBookings(orders.ToXml(), bookings.ToAddServicesXml(), booking.Id,
                    DateTime.MinValue, DateTime.MinValue, page.BillingReference, page.PoNumber, user);
                foreach (ServiceOrder so in page.ServiceOrders.Where(so => so.CategoryTypeCode == CategoryTypeCodes.ATT))
                {
                    foreach (ServiceOrderDetail attendee in so.ServiceOrderDetails)
                        ServiceOrdersDatabase.SaveAttendee(booking.Id, so.CategoryId, attendee.AttendeeName, attendee.EmailAddress, attendee.CompanyName, attendee.Phone,
                            attendee.Notes, attendee.ExternalAttendee, user);
                }
                booking.Changed = true;
                booking.Results = result.RoomExclusionViolationCount > 0 ? Messages.SavedButResourceNotValidOnRoom
                    : result.InventoryViolationCount > 0 ? Messages.SavedButInventoryReset : Messages.AddServicesSuccess;
            }
            page.PageMode = AddServicesPageModes.AddResults;
            return JsonConvert.SerializeObject(page);
        }

        /// <summary>
        /// The price of a service order's lines (the resources' prices times their amounts).
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ServicesPrice(string serviceOrder, int processTemplateId)
        {
            servicesUser();
            ServiceOrder so = JsonConvert.DeserializeObject<ServiceOrder>(serviceOrder);
            DateTime start = so.TimeStart == DateTime.MinValue ? DateTime.Now : so.TimeStart, end = so.TimeEnd == DateTime.MinValue ? start : so.TimeEnd;
            decimal price = ServiceOrdersDatabase.ComputePriceOfResources(so.ToResourcesXml(), processTemplateId, -1, start, end, start, end, start, end);
            return JsonConvert.SerializeObject(new { price = price.ToString("N2", CultureInfo.CurrentCulture) });
        }

        /// <summary>
        /// A booking's service orders, the categories offered to it and the link to edit them.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddServicesBookingServices(int bookingId)
        {
            servicesUser();
            return bookingServices(ServiceOrdersDatabase.AddServicesRebuildData(bookingId), bookingId);
        }

        /// <summary>
        /// Adds an attendee of a category to a booking; answers the booking's services.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddServicesAddAttendee(int bookingId, int categoryId, string name, string email, string company, string phone, string notes, bool visitor)
        {
            VirtualIdentity user = servicesUser();
            ServiceOrdersDatabase.SaveAttendee(bookingId, categoryId, name, email, company, phone, notes, visitor, user);
            return bookingServices(ServiceOrdersDatabase.AddServicesRebuildData(bookingId), bookingId);
        }

        /// <summary>
        /// Changes an attendee of a booking (when changeCounter is the stored one); answers the booking's services.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddServicesUpdateAttendee(int bookingId, int sodId, int changeCounter, string name, string email, string company, string phone, string notes, bool visitor)
        {
            VirtualIdentity user = servicesUser();
            return bookingServices(ServiceOrdersDatabase.UpdateAttendee(bookingId, name, email, company, phone, notes, visitor, sodId, changeCounter, user), bookingId);
        }

        /// <summary>
        /// The reservation's other bookings an attendee category's attendees of a booking may be copied to.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddServicesAttendeeBookings(int categoryId, int bookingId)
        {
            servicesUser();
            return JsonConvert.SerializeObject(ServiceOrdersDatabase.GetAdditionalBookingsForAttendeeCategory(categoryId, bookingId).Tables["AdditionalBookings"]);
        }

        /// <summary>
        /// Copies a booking's attendees of a category to the other bookings chosen; answers the booking's services.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string AddServicesCopyAttendees(int categoryId, int bookingId, int[] bookingIds)
        {
            servicesUser();
            var bookings = new BookingsCollection<Booking>();
            bookings.AddRange(bookingIds.Select(id => new Booking(id)));
            ServiceOrdersDatabase.AddAttendeesToAdditionalBookings(categoryId, bookingId, bookings.ToAddServicesXml());
            return bookingServices(ServiceOrdersDatabase.AddServicesRebuildData(bookingId), bookingId);
        }

        /// <summary>
        /// A service order's questions and answers.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ServiceQuestions(int serviceOrderId)
        {
            servicesUser();
            DataSet data = ServiceOrdersDatabase.UdfDetailsLoadData(serviceOrderId);
            return JsonConvert.SerializeObject(new { questions = data.Tables["Questions"], answers = data.Tables["Answers"] });
        }

        /// <summary>
        /// What sends the user to the outside ordering service that takes a category's orders: for a new order the form
        /// (its action and fields, PostForm), for an order already placed (its line sodId) the address to change it at
        /// (GetCall). The outside service answers ExternalServiceListener.aspx, which records the order on the booking.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ExternalServiceOrder(int reservationId, int processTemplateId, int bookingId, int categoryId, int sodId, string orderId)
        {
            VirtualIdentity user = servicesUser();
            DataTable provider = ServiceOrdersDatabase.ExternalServiceListenerLoadData(bookingId, categoryId).Tables[0];
            if (provider.Rows.Count == 0)
                return JsonConvert.SerializeObject(new { messages = new[] { Messages.ResourceUnavailable } });
            var listener = new SecureQueryString
            {
                ["CategoryId"] = categoryId.ToString(CultureInfo.InvariantCulture),
                ["BookingId"] = bookingId.ToString(CultureInfo.InvariantCulture),
                ["ReservationId"] = reservationId.ToString(CultureInfo.InvariantCulture),
                ["ProcessTemplateId"] = processTemplateId.ToString(CultureInfo.InvariantCulture),
                ["SodId"] = sodId.ToString(CultureInfo.InvariantCulture),
                ["IsEdit"] = sodId > 0 ? "1" : "0",
                ["WebUserId"] = user.EmailAddress,
                ["TimeStamp"] = DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture)
            };
            var emsData = new Dictionary<string, object>
            {
                { "ReturnUrl", UrlHelpers.GetNavigateUrlForShare(Obbevo.Web.Core.Utilities.BuildVirtualPath("ExternalServiceListener.aspx?" + listener.EncryptedString)) },
                { "OrderId", orderId }
            };
            ExternalServiceProvider service = ExternalServiceService.GetProvider(provider.Rows[0][0].ToString());
            DataSet data = ServiceOrdersDatabase.GetDataForExternalService(categoryId, bookingId);
            if (sodId > 0)
                return JsonConvert.SerializeObject(new { url = service.GetOrderEditGetCall(data, emsData) });
            return JsonConvert.SerializeObject(new { action = service.AddCallFormAction(data, emsData), fields = service.AddCallFormFields(data, emsData)["formHtml"] });
        }

        #endregion

        #region Edit services

        [WebMethod(EnableSession = true)]
        public string EditServicesSoData(int soId)
        {
            servicesUser();
            DataSet data = ServiceOrdersDatabase.EditSoData(soId);
            return JsonConvert.SerializeObject(new { so = data.Tables["SoDetails"], serviceTypes = data.Tables["ServiceTypes"] });
        }

        [WebMethod(EnableSession = true)]
        public string EditServicesSodData(int sodId)
        {
            servicesUser();
            DataSet data = ServiceOrdersDatabase.EditSodData(sodId);
            return JsonConvert.SerializeObject(new { sod = data.Tables["SodDetails"], resourceGroups = data.Tables["ResourceGroups"], resourceItems = data.Tables["ResourceItems"] });
        }

        /// <summary>
        /// Changes a service order's service type, times and count; answers whether it was saved (not when it changed
        /// since it was read) and the booking's services.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string EditServicesUpdateSo(int bookingId, int soId, int serviceTypeId, string timeStart, string timeEnd, int estimatedCount, int changeCounter)
        {
            VirtualIdentity user = servicesUser();
            UpdateSoResult result = ServiceOrdersDatabase.UpdateSo(soId, serviceTypeId, DateTime.Parse(timeStart, CultureInfo.InvariantCulture),
                DateTime.Parse(timeEnd, CultureInfo.InvariantCulture), estimatedCount, bookingId, changeCounter, user);
            return bookingServices(result.ForRebuild, bookingId, result.Success == 1 ? null : Messages.ServiceOrderLockoutMessage);
        }

        /// <summary>
        /// Changes a line's amount, instructions and picked items (not under its resource's minimum: the page's message);
        /// answers the booking's services, with a message when the amount was cut down to what is left or the line
        /// changed since it was read.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string EditServicesUpdateSod(int bookingId, int sodId, double quantity, string specialInstructions, int changeCounter, int[] resourceItemIds)
        {
            VirtualIdentity user = servicesUser();
            DataRow sod = ServiceOrdersDatabase.EditSodData(sodId).Tables["SodDetails"].Rows[0];
            if (quantity < sod["MinQuantity"].GetDouble())
                return JsonConvert.SerializeObject(new { messages = new[] { string.Format(CultureInfo.CurrentCulture, Messages.AddServicesMinQuantityViolation, sod["ResourceDescription"], sod["MinQuantity"]) } });
            string items = string.Concat(resourceItemIds.Select(id => "<ri id=\"" + id.ToString(CultureInfo.InvariantCulture) + "\"/>"));
            UpdateSoResult result = ServiceOrdersDatabase.UpdateSod(sodId, quantity, specialInstructions, changeCounter, bookingId, sod["CategoryCode"].ToString(), "<ris>" + items + "</ris>", user);
            return bookingServices(result.ForRebuild, bookingId, result.Success != 1 ? Messages.ServiceOrderLockoutMessage : result.InventoryViolationCount > 0 ? Messages.SavedButInventoryReset : null);
        }

        [WebMethod(EnableSession = true)]
        public string EditServicesCancelSo(int bookingId, int soId)
        {
            VirtualIdentity user = servicesUser();
            return bookingServices(ServiceOrdersDatabase.CancelServiceOrder(soId, bookingId, user), bookingId);
        }

        [WebMethod(EnableSession = true)]
        public string EditServicesCancelSod(int bookingId, int sodId)
        {
            VirtualIdentity user = servicesUser();
            return bookingServices(ServiceOrdersDatabase.CancelServiceOrderDetail(sodId, bookingId, user), bookingId);
        }

        /// <summary>
        /// Adds lines (a JSON list of ServiceOrderDetail: ResourceId, Quantity, SpecialInstructions, ResourceItems) to a
        /// service order of the booking, none under its resource's minimum (the category's resources in categoryModel).
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string EditServicesAddItems(int bookingId, int soId, string sods, string category)
        {
            VirtualIdentity user = servicesUser();
            var lines = JsonConvert.DeserializeObject<ServiceOrderDetailsCollection>(sods);
            CategoryModel model = JsonConvert.DeserializeObject<CategoryModel>(category);
            List<string> messages = lines.Select(l => new { l, r = model.CategoryGroups.SelectMany(g => g.Resources).FirstOrDefault(r => r.ResourceId == l.ResourceId) })
                .Where(x => x.r != null && x.l.Quantity < x.r.MinQuantity)
                .Select(x => string.Format(CultureInfo.CurrentCulture, Messages.AddServicesMinQuantityViolation, x.r.ResourceDescription, x.r.MinQuantity)).ToList();
            if (messages.Count > 0)
                return JsonConvert.SerializeObject(new { messages });
            UpdateSoResult result = ServiceOrdersDatabase.AddSodToExistingSo(soId, bookingId, lines.ToXml(), true, user);
            return bookingServices(result.ForRebuild, bookingId, result.RoomExclusionViolationCount > 0 ? Messages.SavedButResourceNotValidOnRoom
                : result.InventoryViolationCount > 0 ? Messages.SavedButInventoryReset : null);
        }

        #endregion

        /// <summary>
        /// The signed-in user, also made the thread's principal (the service order data methods read it there).
        /// </summary>
        private static VirtualIdentity servicesUser()
        {
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            Thread.CurrentPrincipal = new VirtualSecurity().LoadIdentity(user);
            return user;
        }

        private static void requiredReference(List<string> messages, bool required, string given, string message, string description)
        {
            if (required && string.IsNullOrWhiteSpace(given))
                messages.Add(string.Format(CultureInfo.CurrentCulture, message, description));
        }

        /// <summary>
        /// A booking's rebuild set (AvailableCategories and the service order tables) as JSON, with the link to edit its
        /// services and a message.
        /// </summary>
        private static string bookingServices(DataSet data, int bookingId, string message = null)
        {
            var orders = new ServiceOrdersCollection();
            if (data.Tables.Contains("ServiceOrders"))
                orders.LoadCollectionFromTable(data);
            return JsonConvert.SerializeObject(new
            {
                bookingId,
                serviceOrders = orders,
                availableCategories = data.Tables["AvailableCategories"],
                editServicesUrl = UrlHelpers.BuildEditServicesLink(bookingId),
                messages = message == null ? new string[0] : new[] { message }
            });
        }
    }
}
