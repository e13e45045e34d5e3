namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using AutoMapper;
    using Newtonsoft.Json;
    using Obbevo.Core;
    using Obbevo.Core.Configuration;
    using Obbevo.Data;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.Facilities;
    using Obbevo.Ems.Web.Sites.VirtualEms.Constants;
    using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Web.Core;
    using Obbevo.Web.Text;
    using Resources;

    /// <summary>
    /// The data the portal pages and their scripts ask for, read through the data classes into the
    /// view models (mostly returned as JSON). Tables are read by column name: a column named as a
    /// model property fills that property. Served as the site's script service (ServerApi.asmx): its
    /// web methods answer the page scripts with JSON.
    /// </summary>
    [System.Web.Script.Services.ScriptService]
    public partial class ServerApi : System.Web.Services.WebService
    {
        #region Bookings and reservations

        /// <summary>
        /// A booking row loaded into a portal Booking and copied into the view model; withActions
        /// adds what the owner may do with it (edit, cancel, end, check in).
        /// </summary>
        public static BookingModel CreateBookingFromDataRow(VirtualIdentity webUser, DataRow row, bool withActions)
        {
            var booking = new Reservations.Booking();
            booking.Load(row);
            var eventLink = new SecureQueryString { ["BookingId"] = booking.Id.ToString() };
            var model = new BookingModel
            {
                Id = booking.Id, ReservationId = booking.ReservationId, RoomId = booking.RoomId, BuildingId = booking.BuildingId,
                Date = booking.Date.ToShortDateString(), EventStart = booking.TimeEventStart, EventEnd = booking.TimeEventEnd,
                TimeBookingStart = booking.TimeBookingStart, TimeBookingEnd = booking.TimeBookingEnd, GmtStart = booking.GmtStart, GmtEnd = booking.GmtEnd,
                EventGmtStart = booking.EventGmtStart, EventGmtEnd = booking.EventGmtEnd, UserEventStart = booking.UserEventStart, UserEventEnd = booking.UserEventEnd,
                EventName = booking.EventName, GroupId = booking.GroupId, GroupName = booking.GroupName, Location = booking.LocationDisplay,
                Building = booking.Room.Building.Description, Room = booking.Room.Description, RoomCode = booking.Room.Code,
                RoomTypeId = booking.RoomTypeId, RoomType = booking.RoomType, FloorID = booking.FloorID, Floor = booking.Floor,
                Setup = booking.Setup, VideoConferenceHost = booking.IsVideoConference && booking.IsHost, EventTime = booking.EventTime,
                ReserveType = booking.ReserveType, StatusType = booking.StatusType, Status = booking.Status, StatusId = booking.StatusId,
                StatusTypeId = (int)booking.StatusType, ImageId = booking.ImageId, IsCheckedIn = booking.IsCheckedIn,
                RequiresCheckIn = booking.RoomRequiresCheckin, CheckInMinutes = booking.CheckinAllowedXMinutesBeforeStart,
                TimezoneAbbreviation = booking.TimezoneAbbreviation, WebUserIsOwner = booking.WebUserId == webUser.UserId,
                EventLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("BookingDetails.aspx?" + eventLink.EncryptedString),
                LocationLink = UrlHelpers.GetNavigateUrlForLocationLink(booking.RoomId, booking.BuildingId),
                ReservationSummaryUrl = UrlHelpers.GetNavigateUrlForReservation(booking.ReservationId, null)
            };
            if (withActions)
            {
                model.AllowEdit = booking.CanEdit;
                model.AllowCancel = booking.AllowCancel;
                model.AllowEndNow = booking.AllowEndNow;
                model.RequiresCancelReason = booking.RequiresCancelReason;
                model.DefaultCancelReason = booking.DefaultCancelReason;
                model.CanCheckIn = booking.CanCheckIn;
                model.ShowCheckinButton = booking.DisplayCheckInCheckOutButton(webUser, new BasePageUtilities().CurrentLicense);
            }
            return model;
        }

        /// <summary>
        /// One line per reservation: its first booking, counting the bookings rolled into it.
        /// </summary>
        public static List<BookingModel> RollupBookings(List<BookingModel> bookings)
        {
            return bookings.GroupBy(b => b.ReservationId).Select(g =>
            {
                BookingModel first = g.First();
                first.EventCount = first.TotalNumberOfBookings = g.Count();
                return first;
            }).ToList();
        }

        public static string GetCancelReasons()
        {
            return JsonConvert.SerializeObject(cancelReasons(ReservationsDatabase.GetCancelReasons().Tables["CancelReasons"]));
        }

        /// <summary>
        /// The signed-in user's booking counts per date and reserve type around the date.
        /// </summary>
        public static string GetEventCountsBydate(DateTime date)
        {
            return JsonConvert.SerializeObject(new EventCountModel
            {
                ReservedLabel = ScreenText.Reserved,
                CancelledLabel = ScreenText.Cancelled,
                RequestedLabel = ScreenText.Requested,
                ConflictingLabel = ScreenText.Conflicting,
                EventCounts = map<EventCount>(ReservationsDatabase.GetEventCountsByDate(BasePage.GetIdentityForStaticContext().UserId, date))
            });
        }

        /// <summary>
        /// The signed-in user's bookings on the date, by day, for the home page.
        /// </summary>
        public static string SetMyRequestDataVar(DateTime date)
        {
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            List<BookingModel> bookings = ReservationsDatabase.GetUserBookingsForDate(user.UserId, date).Tables[0].AsEnumerable()
                .Select(row => CreateBookingFromDataRow(user, row, true)).ToList();
            return JsonConvert.SerializeObject(new MyRequestsDataModel
            {
                NextBookingDate = bookings.Count > 0 ? bookings.Min(b => b.EventStart.Date) : (DateTime?)null,
                EventData = bookings.GroupBy(b => b.EventStart.Date).Select(g => new MyRequestsModel { Date = g.Key, Events = g.ToList() }).ToList(),
                UserTimeZone = user.TimeZoneDescription
            });
        }

        public static string GetUserBookedDatesForMonth(DateTime date)
        {
            return JsonConvert.SerializeObject(ReservationsDatabase.GetUserBookedDatesForMonth(BasePage.GetIdentityForStaticContext().UserId, date));
        }

        /// <summary>
        /// Fills the user's current and past reservations (a reservation is past once it has ended
        /// for the user), searched by name, sorted and paged as each list asks.
        /// </summary>
        public static string PopulateReservationList(MyEventsModel model)
        {
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            List<ReservationSummary> reservations = map<ReservationSummary>(ReservationsDatabase.MyEventsGetReservations(user.UserId))
                .Where(r => matches(r.Name, model.ReservationSearchText)).ToList();
            foreach (ReservationSummary reservation in reservations)
            {
                reservation.InPast = reservation.UserEnd < user.NowForUser;
                reservation.EditLink = UrlHelpers.GetNavigateUrlForReservation(reservation.Id, null);
            }
            model.CurrentReservations.EventList = page(model.CurrentReservations, reservations.Where(r => !r.InPast));
            model.PastReservations.EventList = page(model.PastReservations, reservations.Where(r => r.InPast));
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// Fills the user's bookings on the booking list date, searched by name, sorted and paged.
        /// </summary>
        public static string PopulateBookingList(MyEventsModel model)
        {
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            List<BookingSummary> bookings = map<BookingSummary>(ReservationsDatabase.MyEventsGetBookingsByDate(model.BookingListDate, user.UserId).Tables[0])
                .Where(b => matches(b.Name, model.BookingSearchText)).ToList();
            foreach (BookingSummary booking in bookings)
            {
                booking.InPast = booking.UserEnd < user.NowForUser;
                booking.LocationLink = UrlHelpers.GetNavigateUrlForLocationLink(booking.RoomId, booking.BuildingId);
            }
            model.DailyBookings.EventList = page(model.DailyBookings, bookings);
            model.UserTimeZone = user.TimeZoneDescription;
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// The reservation's bookings the user may cancel, with the cancel reasons; the event name
        /// stays empty when the user has no access to the reservation.
        /// </summary>
        public static string PopulateCancelBookingsList(CancelBookingsModel model)
        {
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            DataSet ds = ReservationsDatabase.CancelBookingsLoadData(model.ReservationId, -1, user.UserId);
            foreach (DataRow details in ds.Tables["ReservationDetails"].Rows)
            {
                model.EventName = details["EventName"].ToString();
                model.RequireCancelReason = column(details, "RequireCancelReason").GetBool();
                model.DefaultCancelReasonId = model.DefaultCancelReason = Obbevo.Core.Utilities.GetInt(column(details, "DefaultCancelReason"), -1);
            }
            model.BookingList = ds.Tables["Bookings"].AsEnumerable().Select(row => CreateBookingFromDataRow(user, row, true)).ToList();
            model.CancelReasons = cancelReasons(ds.Tables["CancelReasons"]);
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// The reservation's bookings for the edit-bookings tools, with the change modes the page
        /// offers: date 0 none, 1 earlier, 2 later, 3 to a date; time 0 none, 1 start earlier,
        /// 2 start later, 3 end earlier, 4 end later, 5 to a time; amounts 0 hours, 1 minutes.
        /// </summary>
        public static string PopulateBookingToolsList(BookingToolsModel model)
        {
            DataSet ds = ReservationsDatabase.EditBookingsLoadData(model.ReservationId, BasePage.GetIdentityForStaticContext().UserId);
            foreach (DataRow details in ds.Tables["ReservationDetails"].Rows)
            {
                model.EventName = details["EventName"].ToString();
            }
            model.BookingList = map<BookingToolsBooking>(ds.Tables["Bookings"]);
            model.TimeZones = map<TimeZoneModel>(ds.Tables["TimeZones"]);
            model.DateOptions = options(ScreenText.NoChangeDate, ScreenText.RescheduleBookingEarlier, ScreenText.RescheduleBookingLater, ScreenText.RescheduleBookingToSpecificDate);
            model.TimeOptions = options(ScreenText.NoChangeTime, ScreenText.StartBookingEarlier, ScreenText.StartBookingLater,
                ScreenText.EndBookingEarlier, ScreenText.EndBookingLater, ScreenText.RescheduleBookingToSpecificTime);
            model.HourMinuteOptions = options(ScreenText.Hours, ScreenText.Minutes);
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// The reservation summary: header row, bookings with their edit links, comments,
        /// attachments, custom fields and the rules of the reservation's template.
        /// </summary>
        public static ReservationSummaryParentModel LoadReservationSummaryData(int reservationId, VirtualIdentity webUser)
        {
            DataSet ds = ReservationsDatabase.GetReservationSummaryLoadData(reservationId, webUser);
            DataRow details = ds.Tables["ReservationDetails"].Rows[0];
            int templateId = column(details, "WebTemplateId").GetInt();
            var model = new ReservationSummaryParentModel
            {
                ReservationData = ds.Tables["ReservationDetails"],
                BookingData = map<ReservationSummaryBookingModel>(ds.Tables["Bookings"]),
                Holidays = ds.Tables["Holidays"],
                Comments = ds.Tables["Comments"],
                CancelReasons = ds.Tables["CancelReasons"],
                Attachments = map<AttachmentFile>(ds.Tables["Attachments"]),
                UserDefinedFields = JsonConvert.SerializeObject(ds.Tables["UdfQuestions"]),
                TemplateId = templateId,
                templateRules = new RoomRequestProcessTemplateModel(templateId > 0 ? SecurityDatabase.GetProcessTemplateData(templateId, webUser) : new DataSet()),
                AllowReservationEdit = column(details, "AllowReservationEdit").GetBool(),
                AllowAttachments = column(details, "AllowAttachments").GetBool(),
                AllowedAttachmentFileExtensions = Convert.ToString(column(details, "AllowedAttachmentFileExtensions")),
                DefaultCancelReason = Obbevo.Core.Utilities.GetInt(column(details, "DefaultCancelReason"), -1),
                GetAvailableToBuildingsText = Convert.ToString(column(details, "AvailableToBuildingsText")),
                TemplateHasCategories = column(details, "TemplateHasCategories").GetInt(),
                ShowResourcePricing = column(details, "ShowResourcePricing").GetBool(),
                WebUserIsOwner = column(details, "WebUserId").GetInt() == webUser.UserId,
                CanView = column(details, "CanView").GetBool()
            };
            foreach (ReservationSummaryBookingModel booking in model.BookingData)
            {
                booking.EditUrl = UrlHelpers.BuildBookingEditUrl(reservationId, booking.Id, templateId, !string.IsNullOrEmpty(Convert.ToString(column(details, "ItemId"))),
                    (ProcessTemplateModes)column(details, "TemplateMode").GetInt());
                booking.EditServicesUrl = UrlHelpers.BuildEditServicesLink(booking.Id);
            }
            model.Attachments.ForEach(a => a.Link = UrlHelpers.BuildAttachmentLink(a.Id));
            return model;
        }

        /// <summary>
        /// The reservation's link as sent in confirmations: through LinkLander, naming the database.
        /// </summary>
        public static string ReservationLink(SecureQueryString qs)
        {
            var link = new SecureQueryString();
            link.Add(qs);
            string[] data = DatabaseFactory.GetActiveServerAndDBNames();
            link["dbs"] = data[0];
            link["dbn"] = data[1];
            return EmsParameters.VirtualUrl + "/LinkLander.aspx?" + link.EncryptedString;
        }

        #endregion

        #region Book grid

        /// <summary>
        /// The buildings of a book grid with their hours and rooms (rooms passing roomFilter, a
        /// DataTable filter expression; empty takes all).
        /// </summary>
        public static IEnumerable<EventGridBuildingModel> LoadEventGridModelBuildings(DataTable buildings, DataTable rooms, DataTable buildingHours, string roomFilter, bool promptForBillingReference)
        {
            DataRow[] roomRows = rooms.Select(roomFilter);
            return buildings.AsEnumerable().Select(b =>
            {
                int buildingId = b["BuildingId"].GetInt();
                return new EventGridBuildingModel
                {
                    Id = buildingId,
                    Code = b["BuildingCode"].ToString(),
                    Description = b["BuildingDescription"].ToString(),
                    TimeZoneId = column(b, "TimeZoneId").GetInt(),
                    TimeZone = Convert.ToString(column(b, "Timezone")),
                    OffsetMinutes = column(b, "OffsetMinutes").GetInt(),
                    LocationLink = UrlHelpers.GetNavigateUrlForLocationLink(-1, buildingId),
                    BuildingHours = hours(buildingHours).Where(h => h.BuildingId == buildingId).ToList(),
                    Rooms = roomRows.Where(r => r["BuildingId"].GetInt() == buildingId).Select(r => new EventGridRoomModel
                    {
                        Id = r["RoomId"].GetInt(),
                        Code = r["RoomCode"].ToString(),
                        Description = r["RoomDescription"].ToString(),
                        BuildingId = buildingId,
                        RecordType = (RoomRequestType)column(r, "RecordType").GetInt(),
                        LocationLink = UrlHelpers.GetNavigateUrlForLocationLink(r["RoomId"], buildingId),
                        PromptForBillingReference = promptForBillingReference
                    }).ToList()
                };
            }).ToList();
        }

        /// <summary>
        /// The bookings of a book grid day: the stored ones (GMT times moved to the grid's time
        /// zone by GmtTimes.OffsetToLocal) and the new, unsaved ones of the day.
        /// </summary>
        public static List<BookGridBookings> GetPamBookGridBookings(DataSet ds, DateTime date, IList<Obbevo.Ems.Reservations.Booking> newBookings)
        {
            int offset = ds.Tables.Contains("GmtTimes") && ds.Tables["GmtTimes"].Rows.Count > 0 ? ds.Tables["GmtTimes"].Rows[0]["OffsetToLocal"].GetInt() : 0;
            List<BookGridBookings> bookings = ds.Tables["Bookings"].AsEnumerable().Select(r => gridBooking(
                r["BookingId"].GetInt(), r["RoomId"].GetInt(), column(r, "BookingInRoomId").GetInt(), r["EventName"].ToString(), r["GroupName"].ToString(),
                r["EventGmtStart"].GetDate(), r["EventGmtEnd"].GetDate(), r["BookingGmtStart"].GetDate(), r["BookingGmtEnd"].GetDate(), offset,
                r["DisplayDetails"].GetBool(), false)).ToList();
            bookings.AddRange(newBookings.Where(b => b.Date == date.Date).Select(b => gridBooking(
                b.Id, b.RoomId, 0, b.EventName, b.GroupName, b.EventGmtStart, b.EventGmtEnd, b.GmtStart, b.GmtEnd, b.TimeZoneOffset, true, b.IsHost)));
            return bookings;
        }

        public static string SerializeBookings(IEnumerable<BookGridBookings> bookings, DataTable buildingHours)
        {
            return JsonConvert.SerializeObject(new EventGridBookingModel { Bookings = bookings, BuildingHours = hours(buildingHours) });
        }

        #endregion

        #region Locations, filters, time zones

        /// <summary>
        /// The building and, when a room is asked for, the room of the location details page.
        /// </summary>
        public static LocationDetailsModel BuildLocationDetailsModel(int buildingId, int roomId, Building building, Room room, BuildingsCollection buildings)
        {
            var model = new LocationDetailsModel
            {
                BuildingCode = building.Code,
                BuildingDescription = building.Description,
                BuildingNotes = building.Notes,
                BuildingUrl = building.Url,
                BuildingLocationLink = UrlHelpers.GetNavigateUrlForLocationLink(-1, building.Id),
                BuildingTimeZoneInfo = new TimeZoneModel { TimeZoneID = building.TimezoneId, TimeZone = building.Timezone, TimeZoneAbbreviation = building.TZAbbreviation },
                BuildingImages = images(building.ImagesAndAttachments),
                LocationDetailsUrl = UrlHelpers.GetNavigateUrlForLocationLink(roomId, buildingId)
            };
            if (roomId > 0 && room != null)
            {
                model.RoomId = room.Id;
                model.RoomCode = room.Code;
                model.RoomDescription = room.Description;
                model.RoomUrl = room.Url;
                model.RoomType = room.RoomType;
                model.Floor = room.Floor;
                model.Size = room.Size;
                model.Phone = room.Phone;
                model.Notes = room.Notes;
                model.SetupHours = room.SetupHours;
                model.TeardownHours = room.TeardownHours;
                model.RequiresCheckIn = room.RequiresCheckIn;
                model.CheckInMinutes = room.CheckInMinutes;
                model.SetupTypes = room.SetupTypes.Select(s => new SetupTypeModel { Description = s.Description, MinCapacity = s.MinCapacity, MaxCapacity = s.Capacity }).ToList();
                model.Features = room.Features.Select(f => new BaseGridModel { Description = f.Description }).ToList();
                model.Templates = room.TemplateAssignments == null ? new List<LocationDetailTemplateModel>() : map<LocationDetailTemplateModel>(room.TemplateAssignments);
                foreach (LocationDetailTemplateModel template in model.Templates)
                {
                    template.NavigateUrl = UrlHelpers.BuildTemplateNavigateUrl(template.TemplateId);
                }
                model.RoomImages = images(room.ImagesAndAttachments);
            }
            return model;
        }

        /// <summary>
        /// The items of a filter list as {Id, Description, Type}: Locations, EventTypes or
        /// GroupTypes, for a template (-1 for all of the user's templates).
        /// </summary>
        public static string GetFilterItems(string filterName, string templateXml, int processTemplateId)
        {
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            DataTable values;
            switch ((DynamicFilterNames)Enum.Parse(typeof(DynamicFilterNames), filterName))
            {
                case DynamicFilterNames.Locations:
                    values = Facilities.FacilitiesDatabase.GetLocationsForFilter(user, processTemplateId, templateXml).Tables[0];
                    break;
                case DynamicFilterNames.EventTypes:
                    values = Facilities.FacilitiesDatabase.GetEventTypesForFilter(user, processTemplateId, templateXml);
                    break;
                default:
                    values = Facilities.FacilitiesDatabase.GetGroupTypesForFilter(user);
                    break;
            }
            return JsonConvert.SerializeObject(map<filterModel>(values));
        }

        /// <summary>
        /// The filter options of a search page (parent 0 locations, 1 events, 2 room) for a
        /// template, one row per option with the DynamicFilterOption fields as columns.
        /// </summary>
        public static string GetFilterOptions(int parent, int templateId)
        {
            Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            var cmd = db.GetStoredProcCommand("webapp_DynamicFilter_GetOptions");
            db.AddInParameter(cmd, "ParentId", DbType.Int32, parent);
            db.AddInParameter(cmd, "ProcessTemplateId", DbType.Int32, templateId);
            db.AddInParameter(cmd, "WebUserId", DbType.Int32, BasePage.GetIdentityForStaticContext().UserId);
            db.AddInParameter(cmd, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            return JsonConvert.SerializeObject(map<DynamicFilterOption>(db.ExecuteDataSet(cmd).Tables[0]));
        }

        public static IEnumerable<TimeZoneModel> GetTimeZonesData(int defaultTimeZoneId)
        {
            return map<TimeZoneModel>(SecurityDatabase.GetTimeZones(defaultTimeZoneId));
        }

        #endregion

        #region Services, help text, e-mail

        /// <summary>
        /// Adds a category load (GetCategory / GetCategoryForReservation) to the model. Every
        /// caller builds its own attendee lists, so loadAttendees is false throughout.
        /// </summary>
        public static void PopulateCategoryServicesModel(CategoryServicesModel model, DataSet categoryData, bool loadAttendees)
        {
            ServicesHelper.PopulateCategories(model, categoryData);
        }

        /// <summary>
        /// The resource groups of a resource, each with its items.
        /// </summary>
        public static List<ResourceGroupModel> GetResourceGroupsForResource(DataTable resourceGroups, DataTable resourceItems, DataRow resource)
        {
            List<ResourceGroupModel> groups = map<ResourceGroupModel>(resourceGroups).Where(g => g.ResourceId == resource["ResourceId"].GetInt()).ToList();
            foreach (ResourceGroupModel group in groups)
            {
                group.ResourceGroupItems = map<ResourceGroupItemModel>(resourceItems).Where(i => i.ResourceGroupId == group.ResourceGroupId).ToList();
            }
            return groups;
        }

        /// <summary>
        /// The web text of a lookup key for a parent (parentType names a ParentTypes member), or
        /// defaultText when there is none.
        /// </summary>
        public static string GetHelpTextRecordFromKey(string lookupKey, string parentType, int parentId, string defaultText)
        {
            var texts = new WebTextCollection { DatabaseObject = new Obbevo.Ems.WebText.EmsTextDatabase(), AllowEmpty = true };
            string text = texts.GetByLookupKey(lookupKey, parentId, (ParentTypes)Enum.Parse(typeof(ParentTypes), parentType), 0).Text;
            return string.IsNullOrEmpty(text) ? defaultText : text;
        }

        /// <summary>
        /// Sends an account e-mail from a hash made by BasePage.GenerateQsHash: the web text of the
        /// e-mail type, with {0} standing for the activation or password reset link.
        /// </summary>
        public static void SendEmail(string emailHash)
        {
            var qs = new SecureQueryString(emailHash);
            string email = qs["ConfirmEmail"], userId = qs["WebUserId"], link = string.Empty, textKey, subject;
            switch (qs["ConfirmType"])
            {
                case EmailTypes.SignUpConfirmation:
                    textKey = EmsParameters.Keys.Email.SignUpConfirmation;
                    subject = ScreenText.AccountConfirmationCreate;
                    // MobileLink.aspx activates the account (VirtualSecurity.ValidateUser); it reads this link's query string.
                    var activation = System.Web.HttpUtility.ParseQueryString(string.Empty);
                    activation["ConfirmType"] = ConfirmationTypes.ActivateAccount;
                    activation["ConfirmEmail"] = email;
                    activation["WebUserId"] = userId;
                    link = Obbevo.Web.Core.Utilities.FullPathToRoot + "MobileLink.aspx?" + activation;
                    break;
                case EmailTypes.SignUpRequest:
                    textKey = EmsParameters.Keys.Email.SignUpRequest;
                    subject = ScreenText.AccountConfirmationRequest;
                    break;
                case EmailTypes.SignUpSuccess:
                    textKey = EmsParameters.Keys.Email.SignUpSuccess;
                    subject = Messages.SignUpComplete;
                    break;
                case EmailTypes.PasswordReset:
                    textKey = EmsParameters.Keys.Email.PasswordReset;
                    subject = Messages.YourPasswordReset;
                    link = BasePage.GenerateConfirmationUrl(ConfirmationTypes.PasswordReset, email, userId, "ChangePassword.aspx");
                    break;
                case EmailTypes.PasswordResetSuccess:
                    textKey = EmsParameters.Keys.Email.PasswordResetSuccess;
                    subject = Messages.YourPasswordReset;
                    break;
                default:
                    return;
            }
            Emailer.SendEmail(email, EmsParameters.NameOfSenderForEmail, EmsParameters.EmailOfSenderForEmail,
                string.Format(GetHelpTextRecordFromKey(textKey, "None", 0, string.Empty), link), true, null, subject);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The rows of a table as models, each column filling the property of its name.
        /// </summary>
        private static List<T> map<T>(DataTable table)
        {
            return Mapper.DynamicMap<IDataReader, List<T>>(table.CreateDataReader());
        }

        /// <summary>
        /// A column's value, or null when the table lacks it or it is empty.
        /// </summary>
        private static object column(DataRow row, string name)
        {
            return row.Table.Columns.Contains(name) && row[name] != DBNull.Value ? row[name] : null;
        }

        private static bool matches(string name, string search)
        {
            return string.IsNullOrEmpty(search) || (name ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Sorts by the list's sort property (a model property name), counts and returns its page.
        /// </summary>
        private static List<T> page<T>(EventList list, IEnumerable<T> items)
        {
            var property = typeof(T).GetProperty(list.SortProperty ?? "Start");
            List<T> sorted = (list.SortDescending ? items.OrderByDescending(i => property.GetValue(i, null)) : items.OrderBy(i => property.GetValue(i, null))).ToList();
            list.EventCount = sorted.Count;
            list.PageCount = (sorted.Count + list.PageSize - 1) / list.PageSize;
            return sorted.Skip(list.PageIndex * list.PageSize).Take(list.PageSize).ToList();
        }

        private static List<CancelReason> cancelReasons(DataTable table)
        {
            return table.AsEnumerable().Select(r => new CancelReason { Id = r["ID"].GetInt(), Reason = r["CancelReason"].ToString(), RequireNotes = r["RequireNotes"].GetBool() }).ToList();
        }

        private static List<KeyValuePair<int, string>> options(params string[] texts)
        {
            return texts.Select((text, i) => new KeyValuePair<int, string>(i, text)).ToList();
        }

        private static List<BuildingHoursEventGridModel> hours(DataTable buildingHours)
        {
            return buildingHours.AsEnumerable().Select(h => new BuildingHoursEventGridModel
            {
                BuildingId = h["BuildingId"].GetInt(),
                Date = h["BuildingHoursDate"].GetDate(),
                ClosedAllDay = h["ClosedAllDay"].GetBool(),
                OpenTime = h["OpenTime"].GetDate(),
                CloseTime = h["CloseTime"].GetDate()
            }).ToList();
        }

        private static BookGridBookings gridBooking(int id, int roomId, int bookingInRoomId, string eventName, string groupName, DateTime eventGmtStart, DateTime eventGmtEnd,
            DateTime bookingGmtStart, DateTime bookingGmtEnd, int offsetMinutes, bool displayDetails, bool isHost)
        {
            return new BookGridBookings
            {
                Id = id, RoomId = roomId, BookingInRoomId = bookingInRoomId, EventName = eventName, GroupName = groupName, DisplayDetails = displayDetails, IsHost = isHost,
                EventGMTStart = eventGmtStart, EventGMTEnd = eventGmtEnd, BookingGMTStart = bookingGmtStart, BookingGMTEnd = bookingGmtEnd,
                EventStart = eventGmtStart.AddMinutes(offsetMinutes), EventEnd = eventGmtEnd.AddMinutes(offsetMinutes),
                TimeBookingStart = bookingGmtStart.AddMinutes(offsetMinutes), TimeBookingEnd = bookingGmtEnd.AddMinutes(offsetMinutes),
                Date = bookingGmtStart.AddMinutes(offsetMinutes).ToShortDateString()
            };
        }

        /// <summary>
        /// The image rows (Id, Description, optional LongDescription, IsImage, BinaryData) of an
        /// images-and-attachments table.
        /// </summary>
        private static List<ImageModel> images(DataTable table)
        {
            if (table == null)
                return new List<ImageModel>();
            return table.AsEnumerable().Where(r => column(r, "IsImage").GetBool() && column(r, "BinaryData") != null).Select(r => new ImageModel
            {
                ImageID = r["Id"].GetInt(),
                Description = r["Description"].ToString(),
                LongDescription = Convert.ToString(column(r, "LongDescription")),
                BinaryData = Convert.ToBase64String((byte[])r["BinaryData"])
            }).ToList();
        }

        #endregion
    }
}
