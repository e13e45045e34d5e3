/*
 * Shows an existing reservation's details for editing and handles the page script's callbacks that
 * save them, fetch a group's contacts and update user-defined field answers. On first load, one
 * data set from EditReservationLoadData is turned into a Reservation kept in
 * Session["Reservation"] and into JSON strings that the markup hands to the script (view model,
 * template rules, groups, contacts, UDFs). Later callbacks read that session object back, so a
 * callback only works after this page has loaded in the same session. Save copies the posted
 * details onto the session reservation, checks them and writes them with the change counter read
 * at load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Obbevo.Ems.Security;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Newtonsoft.Json;
using AutoMapper;
using ParentTypes = Obbevo.Web.Text.ParentTypes;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class EditReservation : BasePage, ICallbackEventHandler
    {
        /// <summary>
        /// Stays -1 until read from the query string; it drives the data load, the summary link,
        /// the UDF load and the reservation's Id.
        /// </summary>
        private int _reservationId = -1;
        private int _processTemplateId = -1;

        protected Obbevo.Web.Controls.HelpButton VEMSEditReservation;

        public string WebTemplates { get; set; }
        public string TemplateRules { get; set; }
        public string UDFs { get; set; }
        public string AvailableGroups { get; set; }
        public string CommentLabel { get; set; }
        /// <summary>
        /// False when no comment label row was loaded, since CommentLabel then stays null.
        /// </summary>
        public bool ShowComment { get { return !string.IsNullOrEmpty(CommentLabel); } }
        public string ReservationVM { get; set; }
        public IDictionary<string, string> Defaults { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (DidSessionTimeout())
                return;
            
            if (!License.HasReserveLicense)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoLicense");
                return;
            }

            // The ids are read on every request, postbacks included; only the first load builds
            // the page data below.
            var queryString = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            GetItemFromQueryString(ref _reservationId, "ReservationId", queryString, true);
            GetItemFromQueryString(ref _processTemplateId, "ProcessTemplateId", queryString, true);

            if (!Page.IsPostBack)
            {
                Master.SetDefaultHelpParentValues("VEMSEditReservation", ParentTypes.All, _processTemplateId);

                // One data set holding the named tables read below (SecurityTemplateSettings,
                // TemplateParameters, ReservationDetails, CommentLabel, Comment); its first table
                // also carries AllowEditUdf.
                var reservationData = ReservationsDatabase.EditReservationLoadData(_reservationId, WebUser.UserId);
                var reservation = new Reservation();
                var vm = new EditReservationModel(reservationData);

                var template = new MakeReservationProcessTemplate();
                // The rules template comes from the first SecurityTemplateSettings row (process
                // template id and the add-groups and add-contacts flags) plus the
                // TemplateParameters table.
                template.Load(Utilities.GetInt(reservationData.Tables["SecurityTemplateSettings"].Rows[0]["ProcessTemplateId"]), reservationData.Tables["TemplateParameters"], 
                    Utilities.GetBool(reservationData.Tables["SecurityTemplateSettings"].Rows[0]["AllowAddGroups"]),
                    Utilities.GetBool(reservationData.Tables["SecurityTemplateSettings"].Rows[0]["AllowAddContacts"]));
                reservation.RulesTemplate = template;

                VEMSEditReservation.ParentId = reservation.RulesTemplate.Id;

                // The comment type is the template's VEMS_ReservationComment parameter, with the
                // site-wide EMS setting passed in as the other argument.
                reservation.CommentTypeId = reservation.RulesTemplate.GetParameter("VEMS_ReservationComment", Configuration.EmsParameters.ReservationCommentTypeId);

                DataRow reservationRow = reservationData.Tables["ReservationDetails"].Rows[0];
                var commentLabel = reservationData.Tables["CommentLabel"];
                // The label is set only when the table exists and has a row.
                if (commentLabel != null && commentLabel.Rows.Count > 0)
                {
                    CommentLabel = commentLabel.Rows[0][0].ToString();
                }

                var commentData = reservationData.Tables["Comment"];
                // Exactly one comment row is needed; with none or several, CommentId is -1 and
                // Comment stays unset.
                if (commentData != null && commentData.Rows.Count == 1)
                {
                    reservation.CommentId = Utilities.GetInt(commentData.Rows[0]["ID"]);
                    reservation.Comment = commentData.Rows[0]["Notes"].ToString();
                }
                else
                {
                    reservation.CommentId = -1;
                }
                var courseId = Utilities.GetInt(reservationRow["CourseId"]);
                
                reservation.Id = _reservationId;
                // The counter goes both to the view model and to the session copy; Save passes the
                // session copy to UpdateReservation, and a false result there is reported with the
                // FailedChangeCounter message.
                vm.ChangeCounter = reservation.ChangeCounter = Utilities.GetInt(reservationRow["ChangeCounter"].ToString());

                // The callbacks cast this session entry back to Reservation, so it must be stored
                // before any callback arrives.
                Session["Reservation"] = reservation;

                vm.ReservationId = reservation.Id;
                // The id must be set in QSBuilder before EncryptedString is read, so that the
                // summary link carries it.
                QSBuilder["ReservationId"] = _reservationId.ToString();
                vm.ReservationSummaryUrl = Obbevo.Web.Core.Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

                // Text values are HTML-encoded before they are serialized into ReservationVM; ids
                // are read as integers.
                vm.Details = new ReservationDetailsModel
                {
                    EventName = HttpUtility.HtmlEncode(reservationRow["EventName"]),
                    GroupId = Utilities.GetInt(reservationRow["GroupId"]),
                    BillingReference = HttpUtility.HtmlEncode(reservationRow["BillingReference"]),
                    PoNumber = HttpUtility.HtmlEncode(reservationRow["PoNumber"]),
                    EventTypeId = Utilities.GetInt(reservationRow["EventTypeId"]),
                    FirstContactId = Utilities.GetInt(reservationRow["ContactId"]),
                    FirstContactName = HttpUtility.HtmlEncode(reservationRow["TempContact"]),
                    FirstPhoneTwo = HttpUtility.HtmlEncode(reservationRow["Fax"]),
                    FirstEmail = HttpUtility.HtmlEncode(reservationRow["EmailAddress"]),
                    FirstPhoneOne = HttpUtility.HtmlEncode(reservationRow["Phone"]),
                    CourseId = courseId, 
					FirstPhoneOneLabel = HttpUtility.HtmlEncode(reservationRow["PhoneLabel"]),
					FirstPhoneTwoLabel = HttpUtility.HtmlEncode(reservationRow["FaxLabel"]),
					SecondPhoneOneLabel = HttpUtility.HtmlEncode(reservationRow["PhoneLabel"]),
					SecondPhoneTwoLabel = HttpUtility.HtmlEncode(reservationRow["FaxLabel"]),
                    SecondContactId = Utilities.GetInt(reservationRow["AltContactId"]),
                    SecondContactName = HttpUtility.HtmlEncode(reservationRow["AltTempContact"]),
                    SecondContactEmail = HttpUtility.HtmlEncode(reservationRow["AltEmailAddress"]),
                    SecondContactPhoneOne = HttpUtility.HtmlEncode(reservationRow["AltPhone"]),
                    SecondContactPhoneTwo = HttpUtility.HtmlEncode(reservationRow["AltFax"]),
                    TimezoneId = Utilities.GetInt(reservationRow["TimezoneId"]),
                    Comment = HttpUtility.HtmlEncode(reservation.Comment),
                };

                // Any one of three conditions shows the billing reference: the template parameter,
                // the reservation's ServiceRequiresBillingReference flag, or a value already
                // stored. For example, a stored reference "ABC" shows the field even with both
                // flags false.
                vm.ShowBillingReferences = template.GetParameter("VEMS_BillingReferenceDisplay", Configuration.EmsParameters.ReservationsShowBillingReference)
                    || Utilities.GetBool(reservationRow["ServiceRequiresBillingReference"])
                    || !string.IsNullOrEmpty(vm.Details.BillingReference);

                // When none of the three holds, the bookings are scanned. The first booking that
                // prompts for a billing reference sets both flags. No scan happens if the
                // PromptForBillingReference column is absent.
                if (!vm.ShowBillingReferences)
                {
                    DataTable bookingData = ReservationsDatabase.GetBookingsForReservationSummary(reservation.Id, 1, WebUser.UserId);
                    if (bookingData.Columns.Contains("PromptForBillingReference"))
                    {
                        foreach (DataRow row in bookingData.Rows)
                        {
                            if (Utilities.GetBool(row["PromptForBillingReference"]))
                            {
                                vm.ShowBillingReferences = vm.PromptForBillingReference = true;
                                break;
                            }
                        }
                    }
                }

                // The PO number uses the same three-way rule, with no booking scan.
                vm.ShowPONumber = template.GetParameter("VEMS_ShowPONumber", Configuration.EmsParameters.ReservationsShowPONumber)
                    || Utilities.GetBool(reservationRow["ServiceRequiresPONumber"])
                    || !string.IsNullOrEmpty(vm.Details.PoNumber);

                var groups =
                    AutoMapper.Mapper.DynamicMap<IDataReader, List<Group>>(
                        GroupsDatabase.GetGroupsWebUserCanBookFor(reservation.RulesTemplate.Id, WebUser.UserId).CreateDataReader());
                // With two or more groups, an empty Group goes first so the list opens with a
                // blank choice; a single group is left alone.
                if (groups.Count > 1)
                    groups.Insert(0, new Group());

                // Contacts are preloaded only when the reservation already has a group; otherwise
                // AvailableContacts and AltContacts keep "[]".
                if (vm.Details.GroupId > 0)
                {
                    //get contacts
                    var group = groups.Where(g => g.GroupId == vm.Details.GroupId).FirstOrDefault();
                    // Contacts are required if the group requires them; a group not in the list
                    // counts as not requiring them. The template's phone or email requirement then
                    // turns this on as well.
                    var contactsRequired = group != null ? group.ContactsRequired : false;
                    //if template overrides then use this too
                    contactsRequired = contactsRequired || (template.GetParameter("VEMS_Reservations_RequireContactPhone", Configuration.EmsParameters.ReservationsRequireContactPhone) ||
                        template.GetParameter("VEMS_Reservations_RequireContactEmail", Configuration.EmsParameters.ReservationsRequireContactEmail));
                   // The template id here comes from the view model's ProcessTemplateData, not
                   // from the template loaded above.
                   var availableContacts = GroupContactHelper.GetContactsModelForGroup(vm.Details.GroupId, vm.ProcessTemplateData.Id, contactsRequired);
                   this.AvailableContacts = availableContacts.Contacts.Any() ? JsonConvert.SerializeObject(availableContacts.Contacts) : "[]";
                   this.AltContacts = availableContacts.AlternateContacts.Any() ? JsonConvert.SerializeObject(availableContacts.AlternateContacts) : "[]";
                }
                
                        
                // An empty list is written as "[]" so the script always receives an array.
                AvailableGroups = groups.Any() ? JsonConvert.SerializeObject(groups) : "[]";
                TemplateRules = JsonConvert.SerializeObject(vm.ProcessTemplateData);
                ReservationVM = JsonConvert.SerializeObject(vm);

                if (Utilities.GetBool(reservationData.Tables[0].Rows[0]["AllowEditUdf"]))//this is a layout rule (template settings)
                {
                    LoadUdfCollection(_reservationId);
                }
            }
        }

        public Obbevo.Web.Core.BaseMasterPage Master { get { return (BaseMasterPage)base.Master; } }

        #region callback
        /// <summary>
        /// The page script's actions on the reservation loaded into Session["Reservation"]: "save" (the details),
        /// "getContacts" (the contacts of a group chosen) and "updateUdfs" (the answers, given back as stored).
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            // The base call runs first; ProcessCallback and _callbackParameters are read only
            // after it.
            base.RaiseCallbackEvent(eventArgument);
            if (ProcessCallback)
            {
                try
                {
                    var reservation = (Reservation)Session["Reservation"];
                    // A router value other than these three leaves _callbackResult as it was.
                    switch (_callbackParameters["router"].ToString())
                    {
                        case "save":
                            _callbackResult = Save(reservation, JsonConvert.DeserializeObject<ReservationDetailsModel>(_callbackParameters["details"].ToString()));
                            break;
                        case "getContacts":
                            // Here whether contacts are required comes only from the template's
                            // phone and email parameters.
                            _callbackResult = GroupContactHelper.GetContactsForGroup(Utilities.GetInt(_callbackParameters["groupId"]), reservation.RulesTemplate.Id,
                                reservation.RulesTemplate.GetParameter("VEMS_Reservations_RequireContactPhone", Configuration.EmsParameters.ReservationsRequireContactPhone) ||
                                reservation.RulesTemplate.GetParameter("VEMS_Reservations_RequireContactEmail", Configuration.EmsParameters.ReservationsRequireContactEmail));
                            break;
                        case "updateUdfs":
                            var udfs = new UserDefinedFieldsCollection();
                            // The answers go to the store as XML, and then the stored Answers
                            // table is read back and returned to the script.
                            udfs.AddRange(JsonConvert.DeserializeObject<List<UserDefinedField>>(_callbackParameters["answers"].ToString()));
                            ReservationsDatabase.UpdateUdfs(reservation.Id, (int)UserDefinedFieldParentType.Reservation, udfs.ToXml(), WebUser);
                            _callbackResult = JsonConvert.SerializeObject(ReservationsDatabase.RefreshUdfsData(reservation.Id).Tables["Answers"]);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in a case becomes the callback result through
                    // HandleCallbackError.
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        /// <summary>
        /// Saves the details the user gave when the reservation's rules pass: the required values, and a billing reference
        /// or PO number shown under its validation rule (RequiredAndValid: one of the group's for every booking).
        /// </summary>
        private string Save(Reservation reservation, ReservationDetailsModel details)
        {
            // The posted values overwrite the session reservation before validation, so the
            // session object holds them even when the save is rejected.
            reservation.EventName = details.EventName;
            reservation.EventTypeId = details.EventTypeId;
            reservation.GroupId = details.GroupId;
            reservation.ContactId = details.FirstContactId;
            reservation.TempContact = details.FirstContactName;
            reservation.Phone = details.FirstPhoneOne;
            reservation.Fax = details.FirstPhoneTwo;
            reservation.EmailAddress = details.FirstEmail;
            reservation.AltContactId = details.SecondContactId;
            reservation.AltTempContact = details.SecondContactName;
            reservation.AltPhone = details.SecondContactPhoneOne;
            reservation.AltFax = details.SecondContactPhoneTwo;
            reservation.AltEmailAddress = details.SecondContactEmail;
            reservation.BillingReference = details.BillingReference;
            reservation.PONumber = details.PoNumber;
            reservation.Comment = details.Comment;

            // A reservation that fails ValidateForSave stops the save here, before the database
            // checks below.
            if (!reservation.ValidateForSave())
                return ErrorJsonString(Resources.Messages.AllRequiredFormFieldsMustBeFilledOutUnderTheReservationDetailsTab);

            // The bookings are read once and shared by both checks below.
            var bookings = ReservationsDatabase.GetBookingsForReservationSummary(reservation.Id, 1, WebUser.UserId).AsEnumerable();
            // The billing check runs first; because || stops at the first failure, the PO check
            // runs only when billing passes. Either failure returns the same
            // BillingInvalidMessage.
            if (!IsValid(details.BillingReferenceShowing, reservation.RulesTemplate.GetParameter("VEMS_BillingReferenceValidation", (int)Configuration.EmsParameters.ReservationsBillingReferenceValidation),
                    reservation.BillingReference, b => GroupsDatabase.IsBillingReferenceValidForBooking(reservation.BillingReference, Utilities.GetInt(b["Id"])), bookings)
                || !IsValid(details.PONumberShowing, reservation.RulesTemplate.GetParameter("VEMS_PONumberValidation", (int)Configuration.EmsParameters.ReservationsPOValidation),
                    reservation.PONumber, b => GroupsDatabase.IsPONumberValidForBooking(reservation.PONumber, Utilities.GetInt(b["Id"])), bookings))
                return ErrorJsonString(Resources.Messages.BillingInvalidMessage);

            if (!ReservationsDatabase.UpdateReservation(reservation, details.BillingReferenceShowing, details.PONumberShowing, WebUser.UserId, WebUser.AuditName))
                return ErrorJsonString(Resources.Messages.FailedChangeCounter);
            // A successful save answers with a JSON object holding a single "msg" pair.
            var response = JsonSB;
            BuildJsonPair("msg", Resources.Messages.ReservationUpdatedSuccess, response);
            return CloseJsonSB(response);
        }

        private static bool IsValid(bool showing, int rule, string value, Func<DataRow, bool> validForBooking, IEnumerable<DataRow> bookings)
        {
            // A hidden field or the None rule passes. Otherwise the value must be non-empty, and
            // under RequiredAndValid every booking must accept it. For example: showing,
            // RequiredAndValid, value "P1", and three bookings that all accept it, gives true. Any
            // other rule needs only a non-empty value. With no bookings, All returns true.
            if (!showing || rule == (int)Configuration.BillingAndPOValidation.None)
                return true;
            return !string.IsNullOrEmpty(value) && (rule != (int)Configuration.BillingAndPOValidation.RequiredAndValid || bookings.All(validForBooking));
        }
        #endregion callback

        /// <summary>
        /// JSON strings read by the markup; they stay "[]" when nothing is loaded for them.
        /// </summary>
        public string AvailableContacts = "[]";
        public string AltContacts = "[]";
        public string UserDefinedFields = "[]";
        public string UdfAnswers = "[]";

        private void LoadUdfCollection(int reservationId)
        {
            var summaryData = ReservationsDatabase.UdfEditorLoadData(reservationId, (int)UserDefinedFieldParentType.Reservation);

            UserDefinedFieldsCollection UDFs = new UserDefinedFieldsCollection();
            UDFs.LoadCollectionFromTables(summaryData.Tables["Questions"], summaryData.Tables["Items"]);

            foreach (DataRow row in summaryData.Tables["Answers"].Rows)
            {
                // The field's Id is matched against the answer's UDFTypeID. An answer with no
                // matching question is skipped, and a matched one fills both FieldValue and
                // Answer.
                var udfTypeId = (int)row["UDFTypeID"];
                var field = UDFs.Where(u => u.Id == udfTypeId).FirstOrDefault();
                if (field != null)
                {
                    field.FieldValue = row["FieldValue"].ToString();
                    field.Answer = row["FieldValue"].ToString();
                }
            }

			// Only answered top-level fields (ParentUDFTypeID 0) are sent, sorted by Sequence and
			// then Prompt. For example, two fields with Sequence 1, prompted "Zone" and "Area",
			// come out with "Area" first.
			UserDefinedFields = JsonConvert.SerializeObject(UDFs.Where(u => !string.IsNullOrEmpty(u.FieldValue) && u.ParentUDFTypeID == 0).OrderBy(u => u.Sequence).ThenBy(u => u.Prompt).ToList());
            // The raw answers go out separately as UdfTypeId and FieldValue pairs.
            UdfAnswers = JsonConvert.SerializeObject(summaryData.Tables["Answers"].AsEnumerable().Select(a => new { UdfTypeId = a.Field<int>("UDFTypeID"), FieldValue = a.Field<string>("FieldValue") }));
        }
        
        
        /// <summary>
        /// Maps each booking row to a summary model. Field&lt;T&gt; throws when a non-nullable
        /// column holds DBNull.
        /// </summary>
        private IList<ReservationSummaryBookingModel> BuildBookings(DataTable bookingTable)
        {
            return bookingTable.AsEnumerable().Select(b => new ReservationSummaryBookingModel
            {
                Id = b.Field<int>("Id"),
                ReservationId = b.Field<int>("ReservationId"),
                RoomId = b.Field<int>("RoomId"),
                EventName = b.Field<string>("EventName"),
                TimeBookingStart = b.Field<DateTime>("TimeBookingStart"),
                TimeBookingEnd = b.Field<DateTime>("TimeBookingEnd"),
                EventStart = b.Field<DateTime>("TimeEventStart"),
                EventEnd = b.Field<DateTime>("TimeEventEnd"),
                GmtStartTime = b.Field<DateTime>("GMTStartTime"),
                GmtEndTime = b.Field<DateTime>("GMTEndTime"),
                TimeZoneAbbreviation = b.Field<string>("TimeZoneAbbreviation"),
                RoomCode = b.Field<string>("RoomCode"),
                RoomDescription = b.Field<string>("RoomDescription"),
                BuildingCode = b.Field<string>("RoomCode"),
                BuildingDescription = b.Field<string>("RoomDescription"),
                CanViewRoom = b.Field<int>("CanViewRoom"),
                SetupCount = b.Field<int>("SetupCount"),
                VideoConference = b.Field<bool>("VideoConference"),
                PromptForBillingReference = b.Field<bool>("PromptForBillingReference"),
            }).ToList();
        }
    }
}
