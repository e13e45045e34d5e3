/*
 * Runs a room request page for one reservation process template. On the first load it reads ids
 * from the query, picks a page mode, loads the template's data and puts rules, defaults, groups,
 * contacts and attendees into public JSON strings for the page script. It also stores a
 * reservation in session under keys that end in the template id. Later client callbacks are routed
 * by name: they search rooms, draw the book grid, add rooms to and remove them from that
 * reservation, fetch contacts and dependent questions, and finally save it, add its bookings to a
 * saved reservation or edit one booking. The page mode and the template-keyed session entries link
 * the load to the callbacks, so SetQueryStringValues must run before SetPageMode.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using AutoMapper;
    using Obbevo.Core;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.License;
    using Obbevo.Ems.Reservations;
    using Obbevo.Ems.Security;
    using Obbevo.Ems.Web.Sites.VirtualEms.Infrastructure;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
    using Obbevo.Ems.UserDefinedFields;
    using Obbevo.Security;
    using Obbevo.Web.Controls;
    using Obbevo.Web.Core;
    using Newtonsoft.Json;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class Reservations_RoomRequest : BaseRoomRequest, ICallbackEventHandler, IRegisterHolidays
    {
        /// <summary>
        /// Set only in the invitation add and edit modes, from the first BookingDetails row, and
        /// then given the start and end built from the query's minute offsets.
        /// </summary>
        private Reservations.Booking _booking;

        /// <summary>
        /// These fields hold JSON text. They start as an empty object or array, so they still hold
        /// valid JSON when OnLoad does not fill them, as on a postback or in a mode that never sets
        /// them.
        /// </summary>
        public string PamOptions = "{}";
        public string CategoryAvailabilityData = "[]";
        public string ServiceData = "[]";
        public string FloorMapHash = string.Empty;
        public string FloorMapWebServiceUrl = string.Empty;
        /// <summary>
        /// Stays empty unless invitations are allowed and either no calendar service URL is
        /// configured or building the owner attendee throws.
        /// </summary>
        public string PAMServiceError = string.Empty;
        
        /// <summary>
        /// -1 means the query gave no such flag. SetPageMode tests these against -1, so any other
        /// value, 0 included, selects the invitation mode.
        /// </summary>
        private int _isPamEdit = -1;
        private int _isPamAdd = -1;
        private int _isEdit = -1;

        

        /// <summary>
        /// Set only on a first load with a positive template id; otherwise it keeps false.
        /// </summary>
        public bool AllowPAMAttachments;
        private PAMServiceHelper _pamHelper;
        private DataTable _categoryBuildings = null;

        protected HelpButton VEMSAddBookingHelp;
        protected HelpButton VEMSEditBookingHelp;
        protected HelpButton VEMSResDetailsEventHelp;
        protected HelpButton VEMSResCheckoutMessageHelp;
        protected HelpButton VEMSResDetailsGroupHelp;
        protected HelpButton VEMSResDetailsTicklerHelp;
        protected HelpButton VemsResDetailsPayHelp;
        protected HelpButton VEMSManageUserGroupsHelp;
        protected HelpButton VEMSFindContacts;
        protected HelpButton VEMSReservationSummaryHelp;
        protected HelpButton VEMSReservationRecurrenceHelp;

        protected DropDownWithLabel FloorsFilter;
        protected DropDownWithLabel RoomTypesFilter;
        protected ObbevoCheckBoxList FeaturesFilter;
        protected Label FeaturesLabel;
        protected DropDownWithLabel SetupTypesFilter;
        protected DropDownWithLabel AreasFilter;
        protected Controls_Book BookGrid;
        protected Controls_UserDefinedQuestions ReservationQuestions;

        /// <summary>
        /// Set by SetPageMode on every request, callbacks included. OnLoad may replace it with
        /// ServiceOnlyRequest, but only on the first load, because that happens after the postback
        /// return.
        /// </summary>
        public PageMode PageMode { get; set; }
        public int ReservationID => _reservationId;
        public int BookingID => _bookingId;
        public int DefaultAttendanceValue { get; set; }
        public string BreadcrumbText { get; set; }
        public string BreadcrumbLink { get; set; }
        public string BreadcrumbBookingUpdatedLink { get; set; }

        public string WebTemplates { get; set; }
        public string TemplateRules { get; set; }
        public string UDFs { get; set; }
        public string AvailableGroups { get; set; }
        public string AvailableContacts { get; set; }
        public string Attendees { get; set; }
        /// <summary>
        /// The reservation questions' boxes, "category|udf id|box client id|required" joined by "||".
        /// </summary>
        public string UdfBoxes { get; set; }

        public string CommentLabel { get; set; }
        /// <summary>
        /// True only when the template's view model gives a comment label.
        /// </summary>
        public bool ShowComment => !string.IsNullOrEmpty(CommentLabel);
        public int SetupTypeValidation { get; set; }
        public bool ShowAttendance { get; set; }
        public bool AllowAttachments { get; set; }
        public bool HasFloors { get; set; }
        public bool HasSetupTypes { get; set; }
        public bool HasRoomTypes { get; set; }
        public bool HasFeatures { get; set; }
        /// <summary>
        /// Set from the template's or the user's default times, and set again in the invitation
        /// modes from whether the query's st and et values are present.
        /// </summary>
        public bool DefaultStartConfigured { get; set; }
        public bool DefaultEndConfigured { get; set; }
        /// <summary>
        /// Built by SetDefaultsForViewModel and then partly overwritten from the query: by start,
        /// end and roomid, and in invitation modes by bd, st, et and tzId.
        /// </summary>
        public IDictionary<string, string> Defaults { get; set; }

        public string PhoneLabel => GroupContactHelper.GetPhoneLabel(EmsParameters.DefaultPhoneLabel);
        public string PhoneTwoLabel => GroupContactHelper.GetPhoneLabel(EmsParameters.DefaultFaxLabel);
        public int TemplateId => _templateId;

        public bool HasFloorMap { get; set; }

        public string BookingTabLabel { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The ids must be read first, because SetPageMode derives the mode from them.
            SetQueryStringValues();
            SetPageMode();

            // The redirect happens only when the session is still alive and no reserve license
            // exists. A timed-out session passes this check and is handled elsewhere.
            if (!DidSessionTimeout() && !License.HasReserveLicense)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoLicense");
                return;
            }

            // The floor map needs both the license and the user's viewfloormap role.
            HasFloorMap = License.HasFloorMapLicense &&
                          CurrentPrincipal.IsInRole(VemsRoles.viewfloormap);

            // The floor map hash and URL are set on every request, postbacks and callbacks
            // included, because they come before the postback return.
            FloorMapHash = SecurityHash.GetFloorMapHash();
            FloorMapWebServiceUrl = EmsParameters.FloorMappingWebServiceUrl;

            // Everything below runs only on the first load. Callbacks stop here and rely on what
            // the session and the base page hold.
            if (Page.IsPostBack) return;

            SetWebTemplateCollectionJSON();

            // values necessary that appear on the template-directed lookup screens (building, room, calendar)
            var viewModel = new RoomRequestBaseModel();

            // Stays null unless the template id is positive. It holds the tables read below:
            // TemplateDetails, Parameters, ReservationUdfs, ReservationUdfItems and
            // BookingDetails.
            DataSet initialDataSet = null;
            if (_templateId > 0)
            {
                // Every help button on the page gets the template id as its ParentId.
                VEMSResCheckoutMessageHelp.ParentId = _templateId;
                VEMSResDetailsEventHelp.ParentId = _templateId;
                VEMSResDetailsGroupHelp.ParentId = _templateId;
                VemsResDetailsPayHelp.ParentId = _templateId;
                VEMSResDetailsTicklerHelp.ParentId = _templateId;
                VEMSManageUserGroupsHelp.ParentId = _templateId;
                VEMSFindContacts.ParentId = _templateId;
                VEMSReservationSummaryHelp.ParentId = _templateId;
                VEMSReservationRecurrenceHelp.ParentId = _templateId;

                VEMSAddBookingHelp.ParentId = _templateId;
                VEMSEditBookingHelp.ParentId = _templateId;

                // One database call loads the template, the reservation and the booking data for
                // the current mode and user. The view model is then built from the same set.
                initialDataSet = ReservationsDatabase.GetRoomRequestLoadData(_templateId, _reservationId, _bookingId, (int)PageMode, WebUser);
                viewModel = new RoomRequestBaseModel(initialDataSet);

                // A new request starts a new session reservation under the template's rules, without
                // a recurrence: the recurrence popup, the book grid and this page's callbacks fill it,
                // and the save sends it.
                if (PageMode == PageMode.InitialRequest && initialDataSet.Tables["TemplateDetails"].Rows.Count > 0)
                {
                    var rules = new MakeReservationProcessTemplate();
                    rules.Load(initialDataSet.Tables["TemplateDetails"], initialDataSet.Tables["Parameters"]);
                    var reservation = new Reservations.Reservation { RulesTemplate = rules };
                    // The group and contact lookups this page opens read the template's rules under this key.
                    Session["RulesTemplate" + _templateId] = rules;
                    // The template's reservation questions go into the reservation's Udfs. save()
                    // later writes the answers into them and checks the required ones, and
                    // getUdfDependencies adds and removes dependent questions there.
                    reservation.Udfs.LoadCollectionFromTables(initialDataSet.Tables["ReservationUdfs"], initialDataSet.Tables["ReservationUdfItems"]);
                    setSessionValue("Reservation", reservation);
                    setSessionValue("ActiveRecurrence", null);
                    setSessionValue("ActiveRecurrenceOptions", null);

                    // The list is handed to the questions control before its data source is bound,
                    // and serialized after binding. UdfBoxes therefore carries whatever the
                    // control adds to the list while binding.
                    var udfBoxes = new List<string>();
                    ReservationQuestions.SetList(udfBoxes);
                    ReservationQuestions.SetDataSource(reservation.Udfs);
                    UdfBoxes = WebUtilities.BuildJsStringForObject(udfBoxes);
                }

                // Adding bookings to a saved reservation, or editing one of its bookings, starts the session reservation
                // from the saved one.
                if ((PageMode == PageMode.AddBooking || PageMode == PageMode.EditBooking) && initialDataSet.Tables["TemplateDetails"].Rows.Count > 0)
                {
                    startFromSavedReservation(initialDataSet, viewModel);
                }

                // if only service orders were possible, override the page mode state
                if (viewModel.ProcessTemplateData.Mode == (int)ProcessTemplateModes.ServiceOnly)
                {
                    PageMode = PageMode.ServiceOnlyRequest;
                }

                // A filter shows only when the template turns it on and its list is neither empty
                // nor just one entry with Id -1. For example, Floors = [{Id:-1}] makes HasFloors
                // false, and [{Id:-1},{Id:3}] makes it true if ShowFloorFilter is set.
                HasFloors = viewModel.ProcessTemplateData.Parameters.ShowFloorFilter && viewModel.ProcessTemplateData.Floors.Any() && !(viewModel.ProcessTemplateData.Floors.Count() == 1 && viewModel.ProcessTemplateData.Floors.First().Id == -1);
                // Setup types have no show parameter here; only the list contents decide.
                HasSetupTypes = viewModel.ProcessTemplateData.SetupTypes.Any() && !(viewModel.ProcessTemplateData.SetupTypes.Count() == 1 && viewModel.ProcessTemplateData.SetupTypes.First().Id == -1);
                HasRoomTypes = viewModel.ProcessTemplateData.Parameters.ShowRoomTypeFilter && viewModel.ProcessTemplateData.RoomTypes.Any() && !(viewModel.ProcessTemplateData.RoomTypes.Count() == 1 && viewModel.ProcessTemplateData.RoomTypes.First().Id == -1);
                HasFeatures = viewModel.ProcessTemplateData.Parameters.ShowFeatureFilter && viewModel.ProcessTemplateData.Features.Any() && !(viewModel.ProcessTemplateData.Features.Count() == 1 && viewModel.ProcessTemplateData.Features.First().Id == -1);
                CommentLabel = viewModel.CommentLabel;
                AllowPAMAttachments = EmsParameters.PamAllowAttachments;
                SetupTypeValidation = viewModel.ProcessTemplateData.Parameters.SetupTypeValidation;
                ShowAttendance = viewModel.ProcessTemplateData.Parameters.ShowAttendance;
                // The label becomes the formatted RoomsAndAttendees text only when invitations are
                // allowed. In every other case, including services being possible without
                // invitations, it is the plain plural room title.
                if (!viewModel.ProcessTemplateData.AllowInvitations && (viewModel.ProcessTemplateData.ServicesPossible == 0))
                {
                    BookingTabLabel = EmsParameters.RoomTitlePlural;
                }
                else
                {
                    BookingTabLabel = viewModel.ProcessTemplateData.AllowInvitations
                        ? string.Format(Resources.ScreenText.RoomsAndAttendees, EmsParameters.RoomTitlePlural)
                        : EmsParameters.RoomTitlePlural;
                }

                // These are the groups this user may book for under this template, mapped from the
                // data reader into Group objects.
                var availableGroups = Mapper.DynamicMap<IDataReader, List<Group>>(
                    Groups.GroupsDatabase.GetGroupsWebUserCanBookFor(_templateId, WebUser.UserId).CreateDataReader());

                // With several groups, a blank Group goes first so that no group is preselected.
                // With exactly one, its contacts are loaded at once. With none, AvailableGroups
                // ends up empty and later becomes "[]".
                if (availableGroups.Count > 1)
                {
                    availableGroups.Insert(0, new Group());
                }
                else if (availableGroups.Count == 1)
                {
                    var singleGroup = availableGroups.FirstOrDefault();
                    // Fax and website are included when the group requires contacts, or when the
                    // template (falling back to the EMS parameter) requires a contact phone or
                    // email.
                    var includeFaxAndWebsite = (singleGroup?.ContactsRequired ?? false) ||
                                               (viewModel.ProcessTemplateData.Parameters.GetBoolParam("VEMS_Reservations_RequireContactPhone", EmsParameters.ReservationsRequireContactPhone) ||
                                                viewModel.ProcessTemplateData.Parameters.GetBoolParam("VEMS_Reservations_RequireContactEmail", EmsParameters.ReservationsRequireContactEmail));

                    // pull contacts for group if only one is in the list
                    var groupContacts = GroupContactHelper.GetContactsModelForGroup(availableGroups
                        .Select(x => x.GroupId)
                        .FirstOrDefault(), TemplateId, includeFaxAndWebsite);

                    viewModel.Contacts = groupContacts.Contacts;
                }

                AvailableGroups = availableGroups.Any() ? JsonConvert.SerializeObject(availableGroups) : string.Empty;
                // The template's default attendance, falling back to the EMS-wide parameter.
                DefaultAttendanceValue = viewModel.ProcessTemplateData.Parameters.GetIntParam("VEMS_Reservations_DefaultAttendance", EmsParameters.ReservationsDefaultAttendance);
            }

            // Runs even without a template. When ProcessTemplateData is null,
            // SetDefaultsForViewModel takes its null branch, which only sets the times to "0".
            Defaults = SetDefaultsForViewModel(viewModel.ProcessTemplateData);

            // if the querystring has a start, end, and roomId, set the defaults based on that
            if (QS.AllKeys.Contains("start") && QS.AllKeys.Contains("end") && QS.AllKeys.Contains("roomid"))
            {
                DateTime start = new DateTime();
                DateTime end = new DateTime();
                int roomid = 0, timezoneid = 0;
                BasePage.GetItemFromQueryString(ref start, "start", QS);
                BasePage.GetItemFromQueryString(ref end, "end", QS);
                BasePage.GetItemFromQueryString(ref roomid, "roomid", QS);
                BasePage.GetItemFromQueryString(ref timezoneid, "timezoneid", QS, false);

                Defaults["Date"] = JsonConvert.SerializeObject(start.Date);
                Defaults["StartTime"] = start.TimeOfDay.TotalMinutes.ToString();
                Defaults["EndTime"] = end.TimeOfDay.TotalMinutes.ToString();
                Defaults["RoomId"] = roomid.ToString();
                Defaults["Timezone"] = timezoneid.ToString();
            }

            // When invitations are allowed and the service URL is set, the list starts with the
            // current user as the owner attendee.
            var pamAttendees = new PamAttendeesCollection();

            if (viewModel.ProcessTemplateData != null && viewModel.ProcessTemplateData.AllowInvitations)
            {
                if (string.IsNullOrEmpty(EmsParameters.PamWebServiceUrl))
                {
                    PAMServiceError = Resources.Messages.PamErrorAccessingService;
                }
                else
                {
                    try
                    {
                        var attendee = new PamAttendee(
                            WebUser.Name,
                            WebUser.EmailAddress,
                            false,
                            true) {IsOwner = true};
                        pamAttendees.Add(attendee);
                    }
                    catch (Exception)
                    {
                        PAMServiceError = Resources.Messages.PamErrorAccessingService;
                    }
                }
            }

            // since the session is set when they go into the 'add booking' from the 'select calendar' page, all the
            // changes to the reservation should be saved when they return
            var session = (Reservations.Reservation)Session["Reservation" + _templateId];

            // if the user selected to edit a pam booking, bind existing booking data to the view
            if (PageMode == PageMode.EditPamLocation && session != null && session.Attendees.Count > 0)
            {
                // Attendees whose email equals the user's, compared after ToLower, are flagged as
                // owner before the list is serialized.
                foreach (var attendee in session.Attendees)
                {
                    if (attendee.Email.ToLower() == WebUser.EmailAddress.ToLower())
                    {
                        attendee.IsOwner = true;
                    }
                }

                Attendees = JsonConvert.SerializeObject(session.Attendees.ToList());
                // The invitation's original subject and body go to the page as an object with
                // subject and body properties.
                PamOptions = JsonConvert.SerializeObject(new {
                    subject = session.PamOriginalSubject,
                    body = session.PamOriginalBody
                });
            }
            else
            {
                // Outside the invitation edit mode, the page gets the owner-only list, or an empty
                // list.
                Attendees = JsonConvert.SerializeObject(pamAttendees);
            }

            // The page script always gets a JSON array, even when no groups were serialized.
            if (string.IsNullOrEmpty(AvailableGroups))
            {
                AvailableGroups = "[]";
            }

            // Contacts are filled above only when exactly one group is available; otherwise they
            // are whatever the view model was built with.
            AvailableContacts = JsonConvert.SerializeObject(viewModel.Contacts);

            // if the mode is only service orders, remove all the existing facilities except the charge ones

            if (PageMode == PageMode.ServiceOnlyRequest)
            {
                viewModel.ProcessTemplateData.Facilities = viewModel.ProcessTemplateData.Facilities
                    .Where(f => f.Id > 0 && f.OptType == 2).ToList();
            }

            SetDefaultHelpLookupKey("VemsRoomRequestHelp");

            // New and service-only requests skip the edit, invitation and breadcrumb setup.
            if (PageMode != PageMode.InitialRequest && PageMode != PageMode.ServiceOnlyRequest)
            {
                if (PageMode == PageMode.EditBooking || PageMode == PageMode.EditPamLocation)
                {
                    // The reservation's summary rows for this user are searched for the row whose
                    // Id equals the booking id. That row must exist and allow editing.
                    var summaryData = ReservationsDatabase.GetReservationSummaryBookings(_reservationId, WebUser.UserId);
                    var bookingData = summaryData.AsEnumerable().FirstOrDefault(b => b.Field<int>("Id") == _bookingId);
                    
                    // if we are in edit mode, ensure that they have access to edit the current booking
                    if (bookingData == null || !bookingData.Field<bool>("CanEditBooking"))
                    {
                        Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoAccessToItem");
                    }
                    
                    // if itemid is null, this is not a pam reservation
                    if (summaryData.Columns.Contains("ItemId") && string.IsNullOrEmpty(bookingData["ItemId"].ToString()))
                    {
                        viewModel.ProcessTemplateData.AllowInvitations = false;
                    }

                    // set the page up with the correct booking data for this booking
                    var editBookingModel = viewModel.Bookings.FirstOrDefault(b => b.Id == _bookingId);
                    if (editBookingModel == null)
                    {
                        Obbevo.Web.Core.Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
                    }

                    // The model is emitted as a global script variable named roomRequestEditData.
                    Page.ClientScript.RegisterClientScriptBlock(Page.GetType(), "roomRequestEditData",
                        $"var roomRequestEditData = {JsonConvert.SerializeObject(editBookingModel)};", true);
                }

                if (PageMode == PageMode.EditPamLocation || PageMode == PageMode.AddPamLocation)
                {
                    _booking = new Reservations.Booking();
                    // Only the first BookingDetails row is loaded into _booking.
                    var row = initialDataSet.Tables["BookingDetails"].Rows[0];
                    _booking.Load(row);

                    // bd is a base date, and st and et are minute offsets from it. For example, st
                    // "540" and et "600" on bd give 09:00 to 10:00 that day.
                    var addMinutes = Request.QueryString["st"];
                    var retainMinutes = Request.QueryString["et"];
                    var baseDate = Request.QueryString["bd"];
                    var timezoneId = Request.QueryString["tzId"];

                    try
                    {
                        var date = DateTime.Parse(baseDate);
                        var startTime = date.AddMinutes(int.Parse(addMinutes));
                        var endTime = date.AddMinutes(int.Parse(retainMinutes));
                        // The session booking, when the session holds it, always takes the query
                        // timezone, but the loaded booking takes it only when the id is positive.
                        var sessionBooking = session?.Bookings?.GetById(_bookingId);
                        if (sessionBooking != null)
                        {
                            sessionBooking.TimeZoneId = timezoneId.GetInt();
                        }
                        if (_booking != null && timezoneId.GetInt() > 0)
                        {
                            _booking.TimeZoneId = timezoneId.GetInt();
                        }
                        _booking.TimeEventStart = startTime;
                        _booking.TimeEventEnd = endTime;

                        // The Defaults keep the raw query strings, overriding the template's
                        // defaults and any start, end and roomid values set above.
                        Defaults["Date"] = JsonConvert.SerializeObject(date);
                        Defaults["StartTime"] = addMinutes;
                        Defaults["EndTime"] = retainMinutes;
                        Defaults["Timezone"] = timezoneId;
                        DefaultStartConfigured = !string.IsNullOrEmpty(addMinutes);
                        DefaultEndConfigured = !string.IsNullOrEmpty(retainMinutes);
                    }
                    catch
                    {
                    }
                }

                // Breadcrumbs are set only for the add, edit and invitation modes.
                SetBreadcrumbData(viewModel);
            }

            // The serialized rules reflect the changes made above: AllowInvitations may be cleared
            // for a booking without an item id, and Facilities may be filtered for a service-only
            // request.
            TemplateRules = JsonConvert.SerializeObject(viewModel.ProcessTemplateData);

            // Questions go to the page ordered by Sequence and then by Prompt.
            UDFs = JsonConvert.SerializeObject(viewModel.UserDefinedFields.OrderBy(udf => udf.Sequence).ThenBy(udf => udf.Prompt));

            // Category availability is loaded only when the page ends up in service-only mode.
            if (PageMode == PageMode.ServiceOnlyRequest)
            {
                SetCategoryAvailabilityData(_templateId);
            }
        }

        /// <summary>
        /// Keys get the template id appended. For example, "Reservation" under template 7 is stored
        /// as "Reservation7", so requests under different templates in one session keep separate
        /// reservations.
        /// </summary>
        private void setSessionValue(string key, object value)
        {
            Session[key + _templateId] = value;
        }

        private void SetQueryStringValues()
        {
            // Each flag and id is read into its backing field.
            BasePage.GetItemFromQueryString(ref _isPamEdit, "IsPamEdit", QS, false);
            BasePage.GetItemFromQueryString(ref _isPamAdd, "IsPamAdd", QS, false);
            BasePage.GetItemFromQueryString(ref _isEdit, "IsEdit", QS, false);
            BasePage.GetItemFromQueryString(ref _reservationId, "ReservationId", QS, false);
            BasePage.GetItemFromQueryString(ref _bookingId, "BookingId", QS, false);
            BasePage.GetItemFromQueryString(ref _templateId, "ProcessTemplateId", QS, false);

            // send back to Calendar Fails - when they are creating a new reservation and selecting
            // a booking time from the list of room availability, the querystring is updated with a default reservation
            // and booking id (-2) but the booking is set to the current BookingID property (which forwards on to _bookingId) -1
            // so, check the query string for the BookingId value
            if (_bookingId == -1 && Request.QueryString.AllKeys.Contains("BookingId"))
            {
                _bookingId = Request.QueryString["BookingId"].GetInt();
            }
        }

        /// <summary>
        /// The modes are checked in this order and the first match wins: invitation add, invitation
        /// edit, new request (both ids -1), edit (positive booking id), otherwise add. For example,
        /// ReservationId 40 with BookingId -1 gives AddBooking, and BookingId 12 gives EditBooking.
        /// </summary>
        private void SetPageMode()
        {
            if (_isPamAdd != -1)
            {
                PageMode = PageMode.AddPamLocation;
                Master.SetDefaultHelpParentValues("VEMSAddBookingHelpPopup", Obbevo.Web.Text.ParentTypes.WebTemplate, _templateId);
                return;
            }

            if (_isPamEdit != -1)
            {
                PageMode = PageMode.EditPamLocation;
                Master.SetDefaultHelpParentValues("VEMSEditBookingHelpPopup", Obbevo.Web.Text.ParentTypes.WebTemplate, _templateId);
                return;
            }

            if (_reservationId == -1 && _bookingId == -1)
            {
                PageMode = PageMode.InitialRequest;
                // Every mode except the two invitation modes also sets AllowAddFromLocationDetails
                // in session under the template's key.
                setSessionValue("AllowAddFromLocationDetails", true);
                Master.SetDefaultHelpParentValues("VemsRoomRequestHelpPopup", Obbevo.Web.Text.ParentTypes.WebTemplate, _templateId);
                return;
            }

            if (_bookingId > 0)
            {
                PageMode = PageMode.EditBooking;
                setSessionValue("AllowAddFromLocationDetails", true);
                Master.SetDefaultHelpParentValues("VEMSEditBookingHelpPopup", Obbevo.Web.Text.ParentTypes.WebTemplate, _templateId);
                return;
            }

            PageMode = PageMode.AddBooking;
            setSessionValue("AllowAddFromLocationDetails", true);
            Master.SetDefaultHelpParentValues("VEMSAddBookingHelpPopup", Obbevo.Web.Text.ParentTypes.WebTemplate, _templateId);
        }

        /// <summary>
        /// The ids are put into QSBuilder first, so both links carry them.
        /// </summary>
        private void SetBreadcrumbData(RoomRequestBaseModel roomRequestData)
        {
            QSBuilder["ReservationId"] = _reservationId.ToString();
            QSBuilder["ProcessTemplateId"] = _templateId.ToString();
            QSBuilder["BookingId"] = _bookingId.ToString();

            if (PageMode == PageMode.AddPamLocation || PageMode == PageMode.EditPamLocation)
            {

                BreadcrumbText = ScreenText.BackToManageBookings;
                BreadcrumbLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("PamManageBookings.aspx?" + QSBuilder.EncryptedString);
                // The flag is added after BreadcrumbLink is built, so only
                // BreadcrumbBookingUpdatedLink carries BookingAdded or BookingEdited.
                if (PageMode == PageMode.AddPamLocation) QSBuilder["BookingAdded"] = "1";
                if (PageMode == PageMode.EditPamLocation) QSBuilder["BookingEdited"] = "1";
                BreadcrumbBookingUpdatedLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("PamManageBookings.aspx?" + QSBuilder.EncryptedString);
            }

            if (PageMode == PageMode.AddBooking || PageMode == PageMode.EditBooking)
            {
                // The breadcrumb uses the edited booking's event name when that booking is found,
                // and the reservation's event name otherwise, as in add mode.
                var booking = roomRequestData.Bookings == null ?
                    null :
                    roomRequestData.Bookings.FirstOrDefault(b => b.Id == _bookingId);
                BreadcrumbText = booking != null ? booking.EventName : roomRequestData.ReservationDetails.EventName;
                BreadcrumbLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);
                if (PageMode == PageMode.AddBooking) QSBuilder["BookingAdded"] = "1";
                if (PageMode == PageMode.EditBooking) QSBuilder["BookingEdited"] = "1";
                BreadcrumbBookingUpdatedLink = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);
            }
        }

        private void SetWebTemplateCollectionJSON()
        {
            // The template menu items are built for the current request's user and serialized for
            // the page.
            var principal = new ObbevoPrincipal(System.Web.HttpContext.Current.User.Identity);
            var menuHelper = new MenuHelper(principal.Identity as VirtualIdentity, principal);
            WebTemplates = JsonConvert.SerializeObject(menuHelper.BuildTemplateItems());
        }

        /// <summary>
        /// Returns the user's saved value when the key exists and is not empty; otherwise returns
        /// defaultValue as text. For example, {"Floor": ""} with default "-1" gives "-1".
        /// </summary>
        private string GetDefault(IDictionary<string, string> userOptions, string key, object defaultValue)
        {

            if (userOptions.ContainsKey(key) && !string.IsNullOrEmpty(userOptions[key]))
            {
                return userOptions[key];
            }
            return defaultValue.ToString();
        }

        /// <summary>
        /// Starts from a fixed baseline so every key the page reads exists, then overrides values
        /// with the template's settings and the user's saved options, keeping an option only where
        /// the template still offers it.
        /// </summary>
        private IDictionary<string, string> SetDefaultsForViewModel(RoomRequestProcessTemplateModel templateData)
        {
            var defaults = new Dictionary<string, string>
            {
                {"ResultsAs", "0"},
                {"Facility", "-1"},
                {"FacilityDescription", ScreenText.DropDownAll},
                {"SetupType", string.Empty},
                {"SetupTypeDescription", string.Empty},
                {"RoomType", string.Empty},
                {"RoomTypeDescription", string.Empty},
                {"Floor", string.Empty},
                {"FloorDescription", string.Empty},
                {"Feature", string.Empty},
                {"Timezone", "0"},
                {"EventType", "0"},
                {"Attendance", string.Empty},
                {"EventName", string.Empty},
                {"StartTime", string.Empty},
                {"EndTime", string.Empty},
                {"PamShowTimeAs", "BUSY"},
                {"PamReminder", "-1"}
            };

            if (templateData != null)
            {
                SetDefaultForResultsAs(templateData, defaults);

                // any previously saved selected locations
                var templateUserDefaults = string.Empty;
                // The saved "Location" option may hold several ids separated by commas; the
                // template's BuildingId is the fallback.
                templateUserDefaults = GetDefault(templateData.UserOptions, "Location", templateData.BuildingId);

                defaults["Facility"] = templateUserDefaults;
                
                // multi selection when applicable
                string[] defaultFacilityValues = templateUserDefaults.Split(',');
                // For example, "12,15" where only 12 is one of the template's facilities keeps
                // Facility as "12,15" but takes its description from 12 alone. If neither matches,
                // Facility becomes "0" and then All below.
                if (templateData.Facilities.Any(f => defaultFacilityValues.Any(df => df == f.Id.ToString())))
                {
                    var descriptions = new List<string>();
                    foreach(var fac in defaultFacilityValues)
                    {
                        var facility = templateData.Facilities.FirstOrDefault(f => f.Id.ToString() == fac);
                        if(facility != null)
                            descriptions.Add(facility.Description);
                    }
                    defaults["FacilityDescription"] = string.Join(", ", descriptions); 
                }
                else
                {
                    defaults["Facility"] = "0";
                }

                // default to All when no facility configured or the configured location doesn't belong to the current process template.
                if (defaults["Facility"] == "0")
                {
                    defaults["Facility"] = "-1";
                    defaults["FacilityDescription"] = ScreenText.DropDownAll;
                }

                // A setup type the template doesn't offer falls back to "0" with the No preference
                // text.
                string defaultSetupTypeId = GetDefault(templateData.UserOptions, "SetupType", templateData.DefaultSetupTypeID);
                defaults["SetupType"] = defaultSetupTypeId;

                if (templateData.SetupTypes.Any(f => f.Id.ToString() == defaultSetupTypeId))
                {
                    defaults["SetupTypeDescription"] = templateData.SetupTypes.First(f => f.Id.ToString() == defaultSetupTypeId).Description;
                }
                else
                {
                    defaults["SetupType"] = "0";
                    defaults["SetupTypeDescription"] = ScreenText.NoPreference;
                }

                // An unmatched room type or floor keeps its value but gets an empty description. A
                // matched description has "(all)" replaced with the localized All text.
                string defaultRoomType = GetDefault(templateData.UserOptions, "RoomType", "-1");
                defaults["RoomType"] = defaultRoomType;

                if (templateData.RoomTypes.Any(f => f.Id.ToString() == defaultRoomType))
                {
                    defaults["RoomTypeDescription"] = templateData.RoomTypes.First(f => f.Id.ToString() == defaultRoomType).Description.Replace("(all)", ScreenText.DropDownAll);
                }

                string defaultFloor = GetDefault(templateData.UserOptions, "Floor", "-1");
                defaults["Floor"] = defaultFloor;

                if (templateData.Floors.Any(f => f.Id.ToString() == defaultFloor))
                {
                    defaults["FloorDescription"] = templateData.Floors.First(f => f.Id.ToString() == defaultFloor).Description.Replace("(all)", ScreenText.DropDownAll);
                }

                // A stored timezone of "-1" or "0" is replaced with the user's own timezone, but
                // only when that is positive.
                defaults["Timezone"] = GetDefault(templateData.UserOptions, "Timezone", templateData.TimeZoneId);
                if (defaults["Timezone"] == "-1" || defaults["Timezone"] == "0")
                {
                    if (WebUser.TimeZoneId> 0)
                    {
                     defaults["Timezone"] = WebUser.TimeZoneId.ToString();   
                    }
                }
                defaults["EventType"] = GetDefault(templateData.UserOptions, "EventType", templateData.EventTypeId);
                defaults["EventName"] = GetDefault(templateData.UserOptions, "EventName", templateData.EventName);
                // Empty or "0" attendance becomes "1", so the form never starts with zero people.
                defaults["Attendance"] = GetDefault(templateData.UserOptions, "Attendance", templateData.Parameters.DefaultAttendance);
                if (string.IsNullOrEmpty(defaults["Attendance"]) || defaults["Attendance"] == "0") defaults["Attendance"] = "1";

                // the new VEMS admin defaults are stored in GMT so that we can translate them relative to the current user's timezone
                var startTime = GetDefault(templateData.UserOptions, "StartTime", templateData.StartTime.HasValue ? templateData.StartTime.Value.ToShortTimeString() : string.Empty);
                var endTime = GetDefault(templateData.UserOptions, "EndTime", templateData.EndTime.HasValue ? templateData.EndTime.Value.ToShortTimeString() : string.Empty);

                // A time counts as configured when the saved option or the template's default
                // gives a non-empty string.
                DefaultStartConfigured = !string.IsNullOrEmpty(startTime);
                DefaultEndConfigured = !string.IsNullOrEmpty(endTime);

                // The localized time is turned into minutes after midnight. For example, a
                // localized time of 08:30 gives "510", and an unconfigured time gives "0".
                defaults["StartTime"] = DefaultStartConfigured ? Obbevo.Core.Utilities.GetLocalizedTime(startTime).TimeOfDay.TotalMinutes.ToString() : "0";
                defaults["EndTime"] = DefaultEndConfigured ? Obbevo.Core.Utilities.GetLocalizedTime(endTime).TimeOfDay.TotalMinutes.ToString() : "0";
                defaults["PamShowTimeAs"] = GetDefault(templateData.UserOptions, "PamShowTimeAs", "BUSY");
                defaults["PamReminder"] = GetDefault(templateData.UserOptions, "PamReminder", "-1");
            }
            else
            {
                // Without template data, only the times change, to "0"; the other keys keep their
                // baseline values.
                defaults["StartTime"] = "0";
                defaults["EndTime"] = "0";
            }

            // For a video conference template, the feature filter defaults to the template's
            // FeatureID.
            if (templateData != null && templateData.VideoConference)
            {
                defaults["Feature"] = templateData.FeatureID.ToString();
            }

            return defaults;
        }

        /// <summary>
        /// Editing a booking always shows the grid. Otherwise the user's saved option wins over the
        /// template's parameter.
        /// </summary>
        private void SetDefaultForResultsAs(RoomRequestProcessTemplateModel templateData, IDictionary<string, string> defaults)
        {
            if(PageMode == PageMode.EditBooking)
            {
                defaults["ResultsAs"] = ((int)DisplayResultsAs.Grid).ToString();
                return;
            }

            // the parameter is an integer value which is default if no user option is defined
            var resultsAsValue = string.Empty;
            if (templateData.UserOptions.ContainsKey("ResultsAs"))
            {
                resultsAsValue = templateData.UserOptions["ResultsAs"];
            }
            else
            {
                // The parameter's integer is cast to the enum and turned into its member name. A
                // number with no named member turns into digits and so reaches the List default
                // below.
                resultsAsValue = ((DisplayResultsAs)templateData.Parameters.DefaultDisplayResultsAs).ToString();
            }

            // list, grid, floormap (matching the javascript enum)
            switch (resultsAsValue)
            {
                case "List":
                case "AsList":
                    defaults["ResultsAs"] = ((int)DisplayResultsAs.List).ToString();
                    break;
                case "Grid":
                case "AsGrid":
                    defaults["ResultsAs"] = ((int)DisplayResultsAs.Grid).ToString();
                    break;
                case "FloorMap":
                case "AsFloorMap":
                    defaults["ResultsAs"] = ((int)DisplayResultsAs.FloorMap).ToString();
                    break;
                // Unknown or empty values show results as a list.
                default:
                    defaults["ResultsAs"] = ((int)DisplayResultsAs.List).ToString();
                    break;
            }
        }

        private void SetCategoryAvailabilityData(int templateId)
        {

            // -1 is passed as the second argument of the category availability load.
            var dataSet = ServiceOrdersDatabase.CategoryAvailabilityLoadData(templateId, -1);

            var availableBuildings = dataSet.Tables["AvailableToBuildings"];
            var categories = dataSet.Tables["Categories"];

            var buildings = Mapper.DynamicMap<IDataReader, List<CategoryBuildingModel>>(availableBuildings.CreateDataReader());
            var cats = Mapper.DynamicMap<IDataReader, List<AvailableCategoryModel>>(categories.CreateDataReader());

            foreach (var cat in cats)
            {
                // Categories with a cutoff time get text built from the cutoff time and days; the
                // others get text built from their cutoff hours.
                if (cat.UseCutOff)
                {
                    var date = cat.CutOffTime.GetDate();
                    cat.TimeRestriction = Obbevo.Core.Utilities.SafeStringFormat(ScreenText.CutoffTime, date, cat.CutOffDays);
                }
                else
                {
                    cat.TimeRestriction = Obbevo.Core.Utilities.SafeStringFormat(ScreenText.CutoffHours, cat.CutOffHours);
                }
                
                // Each category gets the buildings whose CategoryId equals the category's ID.
                cat.CategoryBuildings = buildings.Where(x => x.CategoryId == cat.ID).ToList();
            }

            CategoryAvailabilityData = JsonConvert.SerializeObject(cats);
        }

        /// <summary>
        /// The page's callbacks: the filters of the chosen facility, the rooms and the book grid for
        /// the requested dates, adding a room to the session reservation and taking it off, a group's
        /// contacts, the questions that depend on a list answer, and the save. Dates come as
        /// yyyy-MM-dd and times as HH:mm; an active recurrence gives the dates instead.
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            // The base call runs first and sets ProcessCallback and _callbackParameters.
            base.RaiseCallbackEvent(eventArgument);

            if (ProcessCallback)
            {
                try
                {
                    // With no active reservation, every route answers with the session timeout
                    // message.
                    if (activeReservation == null)
                    {
                        _callbackResult = ErrorJsonString(Messages.SessionTimedOut);
                        return;
                    }

                    switch (_callbackParameters["router"].ToString())
                    {
                        // The invitation callbacks (Reservations_RoomRequest.Pam.cs).
                        default:
                            pamCallback(_callbackParameters["router"].ToString());
                            break;
                        case "getFiltersForFacility":
                            getFiltersForFacility(FloorsFilter, RoomTypesFilter, FeaturesFilter, SetupTypesFilter, AreasFilter, FeaturesLabel);
                            break;
                        case "getRooms":
                            getRooms();
                            break;
                        case "getBook":
                            getBook();
                            break;
                        case "addRoom":
                            addRoom();
                            break;
                        case "removeRoom":
                            // Removes every booking of that room, on all of its dates, and answers
                            // with the updated cart.
                            activeReservation.Bookings.RemoveAll(b => b.RoomId == gcbp("RoomId"));
                            _callbackResult = cart();
                            break;
                        case "getContacts":
                            _callbackResult = GroupContactHelper.GetContactsForGroup(gcbp("GroupId"), _templateId);
                            break;
                        case "getUdfDependencies":
                            getUdfDependencies();
                            break;
                        case "save":
                            save();
                            break;
                        // The steps of adding bookings to a saved reservation, editing one booking and a service-only request.
                        case "addBookings" when PageMode == PageMode.AddBooking:
                            addBookings();
                            break;
                        case "editBooking" when PageMode == PageMode.EditBooking:
                            editBooking();
                            break;
                        case "validateServiceOnly" when activeReservation.RulesTemplate.TemplateMode == ProcessTemplateModes.ServiceOnly:
                            validateServiceOnly();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in a route, such as a malformed date or time, becomes the
                    // error answer built from the exception and the parameters.
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        private string callbackValue(string key)
        {
            // A missing key or a null value gives an empty string.
            return _callbackParameters.ContainsKey(key) && _callbackParameters[key] != null ? _callbackParameters[key].ToString() : string.Empty;
        }

        private TimeSpan callbackTime(string key)
        {
            // Times must be two-digit hours and minutes, such as "09:30", which gives 9 hours 30
            // minutes. An empty value throws, and RaiseCallbackEvent turns that into its error
            // answer.
            return TimeSpan.ParseExact(callbackValue(key), "hh\\:mm", CultureInfo.InvariantCulture);
        }

        private string callbackIdsXml(string collection, string item, string key)
        {
            // Builds an XML filter holding the single id given under the key.
            return XMLHelpers.BuildXMLIdFilterString(collection, item, new List<int> { gcbp(key) });
        }

        private SetupTypeValidationRules setupRule
        {
            // The setup validation rule comes from the template's parameter, with the EMS-wide
            // rule as the fallback.
            get { return (SetupTypeValidationRules)activeReservation.RulesTemplate.GetParameter("VEMS_Reservations_SetupValidationRule", (int)EmsParameters.ReservationsSetupTypeValidationRule); }
        }

        /// <summary>
        /// The dates of the active recurrence, else the date asked for.
        /// </summary>
        private List<DateTime> requestedDates()
        {
            if (activeReservation.ActiveRecurrence != null)
            {
                // Recurrence dates lose their time and are sorted ascending, so dateRuleViolation
                // can treat the first as the earliest and the last as the latest.
                return activeReservation.RequestedDates.Select(d => d.Date).OrderBy(d => d).ToList();
            }
            return new List<DateTime> { DateTime.ParseExact(callbackValue("Date"), "yyyy-MM-dd", CultureInfo.InvariantCulture) };
        }

        private static string datesXml(List<DateTime> dates)
        {
            // The dates are joined with commas in the current culture's short date format before
            // being turned into the dates XML.
            return WebUtilities.BuildDatesXml(null, string.Join(",", dates.Select(d => d.ToShortDateString())));
        }

        /// <summary>
        /// The template's date rules, as the recurrence popup applies them: the last date within the
        /// last allowed booking date and, unless minimum days rule, the first not before the first
        /// allowed one.
        /// </summary>
        private string dateRuleViolation(List<DateTime> dates, TimeSpan start, TimeSpan end)
        {
            var rules = activeReservation.RulesTemplate;
            // For example, with a last allowed date D, a booking on D ending at 23:30 passes and
            // one on D+1 fails. The start check compares the full date and time, but is skipped
            // when the template uses minimum days.
            if (dates[dates.Count - 1].Add(end).Date > rules.LastAllowedBookingDate)
            {
                return Messages.LastBookingDateViolation;
            }
            if (!rules.UseMinDays && dates[0].Add(start) < rules.AllowBookingsAfterThisDate)
            {
                return Messages.FirstBookingDateViolation;
            }
            return null;
        }

        private static string unavailableMessage(Facilities.AvailabiltyConflictReason reason)
        {
            // Each known reason maps to its own message; any other reason gets the generic
            // conflict message.
            switch (reason)
            {
                case Facilities.AvailabiltyConflictReason.NoTimeZone: return Messages.RoomUnavailableNoTimezone;
                case Facilities.AvailabiltyConflictReason.Exceeds24Hours: return Messages.RoomUnavailableExceeds24Hours;
                case Facilities.AvailabiltyConflictReason.CutoffTimeRestriction: return Messages.RoomUnavailableCutoffTimeRestriction;
                case Facilities.AvailabiltyConflictReason.CutoffHoursRestriction: return Messages.RoomUnavailableCutoffHoursRestriction;
                case Facilities.AvailabiltyConflictReason.InPast: return Messages.RoomUnavailableInPast;
                case Facilities.AvailabiltyConflictReason.BuildingHoursStartViolation: return Messages.RoomUnavailableBuildingHoursStart;
                case Facilities.AvailabiltyConflictReason.BuilingHoursEndViolation: return Messages.RoomUnavailableBuildingHoursEnd;
                case Facilities.AvailabiltyConflictReason.BuildingClosure: return Messages.RoomUnavailableClosure;
                case Facilities.AvailabiltyConflictReason.NumberOfBookingsPerDate: return Messages.MaxBookingsPerDateViolation;
                default: return Messages.RoomUnavailableConflict;
            }
        }

        /// <summary>
        /// The template's rooms matching the filters, each with the requested dates (yyyy-MM-dd) it can't be had on.
        /// </summary>
        private void getRooms()
        {
            // The date rules are checked before the database is queried, so a violation answers
            // without a search.
            List<DateTime> dates = requestedDates();
            TimeSpan start = callbackTime("StartTime"), end = callbackTime("EndTime");
            string violation = dateRuleViolation(dates, start, end);
            if (violation != null)
            {
                _callbackResult = ErrorJsonString(violation);
                return;
            }

            // The first date's start and end give the times, and the XML carries every requested
            // date. Room types, floors and setup types each filter on one id, and the result is
            // capped at RowCountForBook rows.
            DataSet ds = ReservationsDatabase.GetRoomRequestListData(gcbp("FacilityId"), -1, callbackIdsXml("roomtypes", "roomtype", "RoomTypeId"),
                callbackIdsXml("floors", "floor", "FloorId"), callbackIdsXml("setuptypes", "setuptype", "SetupTypeId"), _templateId, dates[0].Add(start),
                dates[0].Add(end), gcbp("TimeZoneId"), (int)setupRule, gcbp("Attendance"), BookGrid.BuildFeaturesXml(callbackValue("Features")), datesXml(dates),
                EmsParameters.RowCountForBook, false, facilityIdXml, _bookingId, false, false, WebUser);

            var rooms = new List<object>();
            foreach (DataRow row in ds.Tables["Availability"].Rows)
            {
                var room = new Facilities.AvailabilityRoom();
                room.Load(row);
                // Each room's conflicts are loaded from the shared Conflicts table, and each
                // conflict goes out as its date (yyyy-MM-dd) and the message for its reason.
                room.LoadConflicts(ds.Tables["Conflicts"]);
                rooms.Add(new
                {
                    room.Id, room.Display, Building = room.Building.Description, room.Capacity, room.MinCapacity, RecordType = (int)room.RecordType,
                    Conflicts = room.Conflicts.Select(c => new { Date = c.Key.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), Message = unavailableMessage(c.Value) }).ToList()
                });
            }
            _callbackResult = JsonConvert.SerializeObject(new { rooms });
        }

        /// <summary>
        /// The book grid of the day asked for, with the requested time marked.
        /// </summary>
        private void getBook()
        {
            // The grid covers one day only, even when a recurrence is active, and starts at the
            // configured book start time.
            DateTime day = DateTime.ParseExact(callbackValue("Date"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            BookGrid.TemplateId = _templateId;
            BookGrid.OnPage = Pages.RoomRequest;
            DataSet ds = BookGrid.GetData(gcbp("FacilityId"), gcbp("RoomTypeId"), gcbp("SetupTypeId"), gcbp("TimeZoneId"), gcbp("FloorId"), gcbp("Attendance"), -1, -1,
                callbackValue("Features"), day.Add(EmsParameters.BookStartTime), _templateId, facilityIdXml, activeReservation.RulesTemplate.IsVideoConference);
            // The requested start and end on that day are given to the grid to mark.
            BookGrid.RequestingStart = day.Add(callbackTime("StartTime"));
            BookGrid.RequestingEnd = day.Add(callbackTime("EndTime"));
            _callbackResult = BookGrid.BuildBookCallback(ds, day.Add(EmsParameters.BookStartTime));
        }

        /// <summary>
        /// Adds a booking of the room on each requested date to the session reservation when the
        /// template's rules, the setup's capacity and the room's availability allow it; otherwise
        /// says why, with the bookings that hold the room.
        /// </summary>
        private void addRoom()
        {
            var rules = activeReservation.RulesTemplate;
            List<DateTime> dates = requestedDates();
            TimeSpan start = callbackTime("StartTime"), end = callbackTime("EndTime");
            int roomId = gcbp("RoomId"), timeZoneId = gcbp("TimeZoneId"), setupTypeId = gcbp("SetupTypeId"), attendance = gcbp("Attendance");

            string violation = dateRuleViolation(dates, start, end);
            // The checks run in order and stop at the first violation. Invitation and Submission
            // templates skip the count limit. For example, 3 saved bookings, 2 in the cart and 4
            // new dates make 9, which breaks a limit of 8.
            if (violation == null && rules.TemplateMode != ProcessTemplateModes.Invitation && rules.TemplateMode != ProcessTemplateModes.Submission
                && activeReservation.NumberOfExisitingBookings + activeReservation.Bookings.Count + dates.Count > rules.MaxNumberOfBookingsAllowedOnReservation)
            {
                violation = Messages.MaxNumberOfBookingViolation;
            }
            // Capacity is checked only for a chosen setup type under a rule that validates. No
            // capacity row means the setup isn't offered in the room; otherwise the attendance
            // must lie between MinCapacity and Capacity.
            if (violation == null && setupTypeId > 0 && (setupRule == SetupTypeValidationRules.ShowAndValidate || setupRule == SetupTypeValidationRules.ValidateButDoNotShow))
            {
                DataTable capacity = ReservationsDatabase.GetSetupTypeCapacityForRoom(roomId, setupTypeId);
                if (capacity.Rows.Count == 0)
                {
                    violation = Messages.SetupTypeNotAvailableForThisLocation;
                }
                else if (attendance > Obbevo.Core.Utilities.GetInt(capacity.Rows[0]["Capacity"]))
                {
                    violation = Messages.RoomRequestMaxCapacityViolation;
                }
                else if (attendance < Obbevo.Core.Utilities.GetInt(capacity.Rows[0]["MinCapacity"]))
                {
                    violation = Messages.RoomRequestMinCapacityVioliation;
                }
            }
            // ">=" leaves room for the booking being added. For example, a limit of 2 with 1
            // booking saved on that date and 1 in the cart blocks the date.
            if (violation == null && rules.NumberOfAllowedBookingsPerDay > 0 && dates.Any(d =>
                ReservationsDatabase.NumberOfBookingsOnDate(_templateId, d, _bookingId, WebUser.UserId) + activeReservation.Bookings.Count(b => b.Date == d) >= rules.NumberOfAllowedBookingsPerDay))
            {
                violation = Messages.MaxBookingsPerDateViolation;
            }
            if (violation != null)
            {
                _callbackResult = ErrorJsonString(violation);
                return;
            }

            string xml = datesXml(dates);
            DataSet ds = ReservationsDatabase.GetRelatedRoomsAndAvailability(roomId, _templateId, xml, start, end, timeZoneId, setupTypeId, WebUser);
            // No related rooms row means the room can't be booked under this template.
            if (ds.Tables["ReleatedRooms"].Rows.Count == 0)
            {
                _callbackResult = ErrorJsonString(Messages.RoomRequestedUnavailable);
                return;
            }
            // One unavailable date rejects the whole request, and nothing is added. The message
            // comes from the first such row's reason, and the room's conflicts on all requested
            // dates go with it.
            DataRow unavailable = ds.Tables["AvailableDates"].AsEnumerable().FirstOrDefault(r => !Obbevo.Core.Utilities.GetBool(r["Available"]));
            if (unavailable != null)
            {
                _callbackResult = JsonConvert.SerializeObject(new
                {
                    success = "0",
                    msg = unavailableMessage((Facilities.AvailabiltyConflictReason)Obbevo.Core.Utilities.GetInt(unavailable["UnavailableReason"])),
                    conflicts = Mapper.DynamicMap<IDataReader, List<RoomRecurrenceConflict>>(
                        ReservationsDatabase.GetRoomConflictsForDates(roomId, _templateId, xml, start, end, timeZoneId, WebUser).Tables[0].CreateDataReader())
                });
                return;
            }

            // One room object is shared by all the new bookings.
            var room = new Facilities.Room(ds.Tables["ReleatedRooms"], roomId, false);
            // Each available date row becomes one cart booking, with its event, booking and GMT
            // times taken from that row rather than from the requested times.
            foreach (DataRow date in ds.Tables["AvailableDates"].Rows)
            {
                activeReservation.Bookings.Add(new RoomRequestBooking
                {
                    Room = room, TimeZoneId = timeZoneId, SetupTypeId = setupTypeId, SetupCount = attendance,
                    TimeEventStart = Obbevo.Core.Utilities.GetDate(date["TimeEventStart"]), TimeEventEnd = Obbevo.Core.Utilities.GetDate(date["TimeEventEnd"]),
                    TimeBookingStart = Obbevo.Core.Utilities.GetDate(date["TimeBookingStart"]), TimeBookingEnd = Obbevo.Core.Utilities.GetDate(date["TimeBookingEnd"]),
                    GmtStart = Obbevo.Core.Utilities.GetDate(date["GmtStart"]), GmtEnd = Obbevo.Core.Utilities.GetDate(date["GmtEnd"])
                });
            }
            _callbackResult = cart();
        }

        /// <summary>
        /// The session reservation's bookings, as the page lists them (times as yyyy-MM-ddTHH:mm:ss).
        /// </summary>
        private string cart()
        {
            // Each cart entry carries the room id, the location text, the event start and end in
            // sortable "s" format, and the room's record type as a number.
            return JsonConvert.SerializeObject(new
            {
                cart = activeReservation.Bookings.Select(b => new
                {
                    b.RoomId, Location = b.LocationDisplay, Start = b.TimeEventStart.ToString("s", CultureInfo.InvariantCulture),
                    End = b.TimeEventEnd.ToString("s", CultureInfo.InvariantCulture), RecordType = (int)b.Room.RecordType
                })
            });
        }

        /// <summary>
        /// The questions that depend on the list items chosen for a question: they replace the
        /// question's earlier dependants on the session reservation, list questions with their items.
        /// </summary>
        private void getUdfDependencies()
        {
            int parentUdfId = gcbp("UdfId");
            // Ids are split on commas with empty entries dropped, and entries that convert to zero
            // or less are removed. For example, "4,,9" gives [4, 9].
            List<int> itemIds = callbackValue("ItemIds").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => Obbevo.Core.Utilities.GetInt(i)).Where(i => i > 0).ToList();
            activeReservation.Udfs.RemoveAll(u => u.ParentUDFTypeID == parentUdfId);
            var dependants = new List<UserDefinedField>();
            // With no items chosen, the earlier dependants are simply removed and the answer's
            // udfs list is empty.
            if (itemIds.Count > 0)
            {
                foreach (DataRowView row in ReservationsDatabase.GetUdfDependencies(-1, (int)UserDefinedFieldParentType.Reservation, XMLHelpers.BuildXMLIdFilterString("items", "item", itemIds)))
                {
                    var udf = new DependentUDF(row);
                    if (udf.FieldType == UserDefinedFieldType.List)
                    {
                        // Dependent list questions get their items here, so the page can draw them
                        // without another callback.
                        udf.Items = ReservationsDatabase.UDFDefinitionItems(udf.EMSID, !udf.Required).Cast<DataRowView>().Select(i => new UserDefinedFieldItem
                        {
                            ID = Obbevo.Core.Utilities.GetInt(i["ID"]), ItemDescription = i["Description"].ToString(), UDFTypeId = udf.EMSID
                        }).ToList();
                    }
                    dependants.Add(udf);
                }
            }
            activeReservation.Udfs.AddRange(dependants);
            _callbackResult = JsonConvert.SerializeObject(new { udfs = dependants });
        }

        /// <summary>
        /// Saves the session reservation with the event details given, sends the confirmation when
        /// the template asks for it on submit, and answers with the reservation summary's link.
        /// </summary>
        private void save()
        {
            var reservation = activeReservation;
            var rules = reservation.RulesTemplate;
            // Every event and contact field is overwritten from the callback, so values the page
            // leaves out become empty or take what gcbp gives for them.
            reservation.EventName = callbackValue("EventName").Trim();
            reservation.EventTypeId = gcbp("EventTypeId");
            reservation.TimezoneId = gcbp("TimeZoneId");
            reservation.GroupId = gcbp("GroupId");
            reservation.ContactId = gcbp("ContactId");
            reservation.TempContact = callbackValue("TempContact");
            reservation.Phone = callbackValue("Phone");
            reservation.EmailAddress = callbackValue("EmailAddress");
            reservation.AltContactId = gcbp("AltContactId");
            reservation.AltPhone = callbackValue("AltPhone");
            reservation.AltEmailAddress = callbackValue("AltEmailAddress");
            reservation.BillingReference = callbackValue("BillingReference");
            reservation.PONumber = callbackValue("PONumber");
            reservation.Comment = callbackValue("Comment");
            reservation.CommentTypeId = rules.GetParameter("VEMS_ReservationComment", EmsParameters.ReservationCommentTypeId);
            // Answers arrive as JSON keyed by question id, such as {"12":"Yes"}. Questions not in
            // the JSON keep their earlier answer, and a missing Udfs value counts as no answers.
            var answers = JsonConvert.DeserializeObject<Dictionary<int, string>>(string.IsNullOrEmpty(callbackValue("Udfs")) ? "{}" : callbackValue("Udfs"));
            foreach (UserDefinedField udf in reservation.Udfs.Where(u => answers.ContainsKey(u.Id)))
            {
                udf.Answer = answers[udf.Id];
            }
            // Every cart booking takes the reservation's event name and type.
            foreach (RoomRequestBooking booking in reservation.Bookings)
            {
                booking.EventName = reservation.EventName;
                booking.EventTypeId = reservation.EventTypeId;
            }

            // A required question counts as unanswered when its answer is empty, or when it is a
            // list question whose answer is "0".
            UserDefinedField unanswered = reservation.Udfs.FirstOrDefault(u => u.Required && (string.IsNullOrEmpty(u.Answer) || (u.FieldType == UserDefinedFieldType.List && u.Answer == "0")));
            string violation = null;
            // The checks run in this order and only the first failure is reported: event name, at
            // least one room, required answers, terms, reservation validation, billing reference,
            // PO number, unavailable bookings.
            if (string.IsNullOrEmpty(reservation.EventName))
                violation = ScreenText.MissingEventName;
            else if (reservation.Bookings.Count == 0)
                violation = Messages.AtLeastOneRoomIsRequired;
            else if (unanswered != null)
                violation = string.Format(Messages.IsRequiredFormat, unanswered.Prompt);
            else if (!string.IsNullOrEmpty(rules.TermsAndConditions) && !Obbevo.Core.Utilities.GetBool(callbackValue("TermsAccepted")))
                violation = Messages.AgreeToTerms;
            else if (!reservation.ValidateForSave())
                violation = Messages.ReservationValidationFailed;
            else if (!reservation.IsBillingReferenceValid)
                violation = Messages.BillingInvalidMessage;
            else if (!reservation.IsPONumberValid)
                violation = ScreenText.InvalidPONumber;
            else if (reservation.HaveUnavailableBooking)
                violation = Messages.RoomRequestedUnavailable;
            if (violation != null)
            {
                _callbackResult = ErrorJsonString(violation);
                return;
            }

            // The template's invitations: the meeting is made on the calendar service first (Reservations_RoomRequest.Pam.cs).
            if (!createPamMeeting(reservation))
            {
                _callbackResult = ErrorJsonString(Messages.ErrorCreatingCalendarItem);
                return;
            }
            SaveReservationResult result = ReservationsDatabase.SaveReservation(reservation, WebUser);
            // The calendar ids are stored against the new reservation id, so this must follow the
            // save.
            addPamIds(result.ReservationId);
            // A confirmation is sent only when the template's parameter (or the EMS default) asks
            // for it on submit, in the configured format, subject and sender.
            if (rules.GetParameter(EmsParameters.Keys.RoomRequest.SendConfirmationOnSubmit, EmsParameters.ReservationsSendSummaryOnSubmit))
            {
                new ReservationConfirmationEmailer().SendReservationConfirmation(
                    (ConfirmationWebTemplateFormats)rules.GetParameter(EmsParameters.Keys.RoomRequest.AutoConfirmationFormat, (int)EmsParameters.AutoConfirmationFormat),
                    result.ReservationId, _templateId, result.ReportSetupId, new SecureQueryString(), EmsParameters.EmailOfSenderForEmail, EmsParameters.NameOfSenderForEmail,
                    rules.GetParameter(EmsParameters.Keys.RoomRequest.SubjectForEmail, EmsParameters.ReservationsSubjectForEmail), WebUser);
            }
            // Clearing the session entries ends this request's reservation, so a return to the
            // page starts over.
            setSessionValue("Reservation", null);
            setSessionValue("ActiveRecurrence", null);
            setSessionValue("ActiveRecurrenceOptions", null);

            // The link carries the new reservation's id, not the page's _reservationId.
            QSBuilder["ReservationId"] = result.ReservationId.ToString();
            _callbackResult = JsonConvert.SerializeObject(new { url = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString) });
        }

        #region Add bookings, edit a booking, service-only request

        /// <summary>
        /// The session reservation of a saved one: its id, event name and type and the number of its bookings; when a
        /// booking is edited, that booking (with its change counter) is its booking.
        /// </summary>
        private void startFromSavedReservation(DataSet initialDataSet, RoomRequestBaseModel viewModel)
        {
            var rules = new MakeReservationProcessTemplate();
            rules.Load(initialDataSet.Tables["TemplateDetails"], initialDataSet.Tables["Parameters"]);
            DataTable bookings = initialDataSet.Tables["BookingDetails"];
            // NumberOfExisitingBookings is what addRoom adds to the cart size when checking the
            // template's booking limit.
            var reservation = new Reservations.Reservation { RulesTemplate = rules, Id = _reservationId, NumberOfExisitingBookings = bookings.Rows.Count };
            reservation.EventName = viewModel.ReservationDetails == null ? string.Empty : viewModel.ReservationDetails.EventName;
            foreach (DataRow row in bookings.Rows)
            {
                // The event type is taken from every row, so the last row's type wins.
                reservation.EventTypeId = Obbevo.Core.Utilities.GetInt(row["EventTypeID"]);
                // Only edit mode loads rows into the cart. In add mode the cart starts empty, so
                // addBookings sends only the rooms added on this page.
                if (PageMode == PageMode.EditBooking)
                {
                    var booking = new RoomRequestBooking();
                    booking.Load(row);
                    reservation.Bookings.Add(booking);
                }
            }
            setSessionValue("Reservation", reservation);
            setSessionValue("ActiveRecurrence", null);
            setSessionValue("ActiveRecurrenceOptions", null);
        }

        /// <summary>
        /// Adds the rooms added to the saved reservation (under its event name and type) and answers with its summary's
        /// link, saying a booking was added.
        /// </summary>
        private void addBookings()
        {
            var reservation = activeReservation;
            // An empty cart answers with the at-least-one-room message, and nothing is saved.
            if (reservation.Bookings.Count == 0)
            {
                _callbackResult = ErrorJsonString(Messages.AtLeastOneRoomIsRequired);
                return;
            }
            foreach (RoomRequestBooking booking in reservation.Bookings)
            {
                booking.EventName = reservation.EventName;
                booking.EventTypeId = reservation.EventTypeId;
            }
            ReservationsDatabase.AddBookings(reservation, WebUser);
            // summaryLink also clears the session reservation.
            _callbackResult = summaryLink("BookingAdded");
        }

        /// <summary>
        /// Moves the booking edited to the room, date and times asked for (in the time zone given), with the attendance and
        /// setup given, where the template's date rules allow it and nothing else holds the room then (the page's message,
        /// with the bookings holding it, otherwise); answers with the summary's link, saying the booking was edited, or
        /// with the message of the edit's result.
        /// </summary>
        private void editBooking()
        {
            // The session booking loaded by startFromSavedReservation supplies the event name, the
            // event type and the change counter passed to the save.
            var booking = activeReservation.Bookings.GetById(_bookingId);
            // Editing always uses the single date from the callback and ignores any recurrence.
            var dates = new List<DateTime> { DateTime.ParseExact(callbackValue("Date"), "yyyy-MM-dd", CultureInfo.InvariantCulture) };
            TimeSpan start = callbackTime("StartTime"), end = callbackTime("EndTime");
            int roomId = gcbp("RoomId"), timeZoneId = gcbp("TimeZoneId");
            string violation = dateRuleViolation(dates, start, end);
            if (violation != null)
            {
                _callbackResult = ErrorJsonString(violation);
                return;
            }

            // all is an id filter holding only -1, used for room types, floors and setup types.
            string xml = datesXml(dates), all = XMLHelpers.BuildXMLIdFilterString("ids", "id", new List<int> { -1 });
            // The room is fixed and the facility filter is -1. Setup validation is off, attendance
            // is -1 and one row is asked for, so this checks only whether the room is free at the
            // new time, excluding the booking itself.
            DataSet ds = ReservationsDatabase.GetRoomRequestListData(-1, roomId, all, all, all, _templateId, dates[0].Add(start), dates[0].Add(end), timeZoneId,
                (int)SetupTypeValidationRules.None, -1, BookGrid.BuildFeaturesXml(string.Empty), xml, 1, false, WebUtilities.BuildFacilityXmlFromString("-1"), _bookingId, false, false, WebUser);
            if (ds.Tables["Availability"].Rows.Count == 0)
            {
                _callbackResult = ErrorJsonString(Messages.RoomRequestedUnavailable);
                return;
            }
            // Any conflict row rejects the edit. The message comes from the first row's
            // UnavailableReasonFlag, and the room's conflicts on that date go with it.
            if (ds.Tables["Conflicts"].Rows.Count > 0)
            {
                _callbackResult = JsonConvert.SerializeObject(new
                {
                    success = "0",
                    msg = unavailableMessage((Facilities.AvailabiltyConflictReason)Obbevo.Core.Utilities.GetInt(ds.Tables["Conflicts"].Rows[0]["UnavailableReasonFlag"])),
                    conflicts = Mapper.DynamicMap<IDataReader, List<RoomRecurrenceConflict>>(
                        ReservationsDatabase.GetRoomConflictsForDates(roomId, _templateId, xml, start, end, timeZoneId, WebUser).Tables[0].CreateDataReader())
                });
                return;
            }

            // The saved times come from the first AvailableDates row of the availability call
            // rather than from the raw requested times.
            DataRow times = ReservationsDatabase.GetRelatedRoomsAndAvailability(roomId, _templateId, xml, start, end, timeZoneId, gcbp("SetupTypeId"), WebUser).Tables["AvailableDates"].Rows[0];
            // Attendance and setup type are clamped at zero. For example, an Attendance of -1 is
            // saved as 0.
            EditBookingResult result = ReservationsDatabase.EditBookingSave(_bookingId, booking.EventName, Math.Max(gcbp("Attendance"), 0), roomId,
                Obbevo.Core.Utilities.GetDate(times["TimeEventStart"]), Obbevo.Core.Utilities.GetDate(times["TimeEventEnd"]), booking.EventTypeId, Math.Max(gcbp("SetupTypeId"), 0),
                booking.ChangeCounter, WebUser);
            // A failed edit answers with the message mapped from its error code; a successful one
            // answers with the summary link flagged BookingEdited.
            _callbackResult = result.Success ? summaryLink("BookingEdited") : ErrorJsonString(editBookingMessage(result.ErrorCode));
        }

        private static string editBookingMessage(EditBookingErrors error)
        {
            // Each known error code maps to its own message; any other code gets the generic
            // update-unsuccessful message.
            switch (error)
            {
                case EditBookingErrors.BookingWindowViolation: return Messages.EditBookingWindowViolation;
                case EditBookingErrors.CategoryWindowViolation: return Messages.EditBookingCategoryWindowViolation;
                case EditBookingErrors.MaxCapacityViolation: return Messages.EditBookingMaxCapacityViolation;
                case EditBookingErrors.BuildingHoursViolation: return Messages.EditBookingBuildingHoursViolation;
                case EditBookingErrors.LastAvailableDateViolation: return Messages.EditBookingLastDateViolation;
                case EditBookingErrors.MinCapacityViolation: return Messages.EditBookingMinCapacityViolation;
                case EditBookingErrors.TwentyFourHourViolation: return Messages.EditBookingsBookingWouldExceed24Hours;
                case EditBookingErrors.SetupTypeNotOnRoom: return Messages.EditBookingSetupNotOnRoom;
                case EditBookingErrors.CategoryNotAllowedOnWeekend: return Messages.EditBookingsCategoryWeekendViolation;
                case EditBookingErrors.NumberOfBookingsPerDateViolation: return Messages.EditBookingsMaxNumberPerDateViolation;
                default: return Messages.EditBookingUpdateUnsuccessful;
            }
        }

        /// <summary>
        /// A service-only request's bookings on the requested dates, at the times asked for (local to the building), in
        /// the building chosen, where the template's date rules and the building allow them; the location described is
        /// the reservation's. Answers with the bookings as the page lists them.
        /// </summary>
        private void validateServiceOnly()
        {
            List<DateTime> dates = requestedDates();
            TimeSpan start = callbackTime("StartTime"), end = callbackTime("EndTime");
            // The date rules are checked first. Only when they pass is a positive FacilityId
            // required; for example, FacilityId 0 gives the select-a-location message.
            string violation = dateRuleViolation(dates, start, end) ?? (gcbp("FacilityId") > 0 ? null : Messages.YouMustSelectALocation);
            if (violation != null)
            {
                _callbackResult = ErrorJsonString(violation);
                return;
            }

            DataSet ds = ReservationsDatabase.ValidateServiceOnlyRequest(gcbp("FacilityId"), _templateId, datesXml(dates), start, end);
            // An UnavailableReason of zero or more marks a date as unavailable, so only negative
            // values count as available.
            DataRow unavailable = ds.Tables["Bookings"].AsEnumerable().FirstOrDefault(r => Obbevo.Core.Utilities.GetInt(r["UnavailableReason"]) >= 0);
            // No reservation details row gives the generic unavailable message. Otherwise the
            // first unavailable date's reason decides the message, and no bookings are added.
            if (ds.Tables["ReservationDetails"].Rows.Count == 0 || unavailable != null)
            {
                _callbackResult = ErrorJsonString(unavailable == null ? Messages.RoomRequestedUnavailable
                    : unavailableMessage((Facilities.AvailabiltyConflictReason)Obbevo.Core.Utilities.GetInt(unavailable["UnavailableReason"])));
                return;
            }

            DataRow details = ds.Tables["ReservationDetails"].Rows[0];
            // The room comes from the details row's RoomId. The bookings use that row's
            // TimeZoneId, not the timezone sent by the page.
            var room = new Facilities.Room(ds.Tables["ReservationDetails"], Obbevo.Core.Utilities.GetInt(details["RoomId"]), false);
            activeReservation.TempRoomDescription = callbackValue("TempRoomDescription");
            // Bookings are appended to whatever the cart already holds, one per Bookings row, with
            // no setup type and attendance clamped at zero.
            foreach (DataRow date in ds.Tables["Bookings"].Rows)
            {
                activeReservation.Bookings.Add(new RoomRequestBooking
                {
                    Room = room, TimeZoneId = Obbevo.Core.Utilities.GetInt(details["TimeZoneId"]), SetupCount = Math.Max(gcbp("Attendance"), 0),
                    TimeEventStart = Obbevo.Core.Utilities.GetDate(date["TimeEventStart"]), TimeEventEnd = Obbevo.Core.Utilities.GetDate(date["TimeEventEnd"]),
                    TimeBookingStart = Obbevo.Core.Utilities.GetDate(date["TimeBookingStart"]), TimeBookingEnd = Obbevo.Core.Utilities.GetDate(date["TimeBookingEnd"]),
                    GmtStart = Obbevo.Core.Utilities.GetDate(date["GmtStart"]), GmtEnd = Obbevo.Core.Utilities.GetDate(date["GmtEnd"])
                });
            }
            _callbackResult = cart();
        }

        /// <summary>
        /// Ends the session reservation and gives the reservation summary's link with the flag of what was done.
        /// </summary>
        private string summaryLink(string done)
        {
            setSessionValue("Reservation", null);
            setSessionValue("ActiveRecurrence", null);
            setSessionValue("ActiveRecurrenceOptions", null);
            QSBuilder["ReservationId"] = _reservationId.ToString();
            QSBuilder[done] = "1";
            return JsonConvert.SerializeObject(new { url = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString) });
        }

        #endregion

        protected string GetAvailableToBuildingsText()
        {
            // The text is formatted with the plural building title.
            return Obbevo.Core.Utilities.SafeStringFormat(ScreenText.AvailableToBuildings, EmsParameters.BuildingTitlePlural);
        }

        /// <summary>
        /// The page's master cast to BaseMasterPage, which SetPageMode uses to set the help
        /// defaults.
        /// </summary>
        public BaseMasterPage Master => (BaseMasterPage)Page.Master;
    }
}
