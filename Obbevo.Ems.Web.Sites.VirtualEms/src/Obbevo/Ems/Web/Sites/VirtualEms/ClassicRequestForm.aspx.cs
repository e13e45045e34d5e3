/*
 * Serves a reservation request form for one process template. It first checks the template,
 * sign-in and license, and leaves on the first failed check. On first load it reads one DataSet of
 * template data and builds a rules object, which it stores in session for other pages such as the
 * contact lookup. It merges the user's saved options over the template defaults and serializes the
 * result into the TemplateRules, PageData and UserDefinedFields strings for the page markup.
 * `_userOptions` must be filled before any call to getDefault, because getDefault reads only that
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Obbevo.Data;
using Obbevo.Core;
using Obbevo.Web.Core;
using Obbevo.Security;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Resources;
using System.Data.SqlClient;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Newtonsoft.Json;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class ClassicRequestForm : BasePage, IRegisterHolidays
    {
        #region" Private Fields "
        /// <summary>
        /// This is the template id from the decrypted query string, and it is also the suffix of
        /// the session keys this page clears or writes.
        /// </summary>
        int _templateId;
        List<string> _webRequestUdfs = new List<string>();
        /// <summary>
        /// Key/value pairs from the "UserOptions" table. A repeated key would make Add throw.
        /// </summary>
        Dictionary<string, string> _userOptions = new Dictionary<string, string>();
        #endregion
        #region" Private Properties "
        private string resSessionKey
        {
            // For example, template 7 gives "Reservation7". resetReservation derives
            // "ActiveRecurrence7" and "ActiveRecurrenceOptions7" from it by replacing the prefix.
            get { return "Reservation" + _templateId; }
        }

        #endregion 
        #region" Event Handlers "
        public string TemplateRules { get; set; }

        public new Obbevo.Web.Core.BaseMasterPage Master
        {
            get { return (BaseMasterPage)base.Master; }
        }

        public string PageData { get; set; }
        public string UserDefinedFields { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            NameValueCollection qs = Obbevo.Web.Core.Utilities.DecryptedQueryString;
            GetItemFromQueryString(ref _templateId, "ProcessTemplateId", qs, true);

            // Access checks run in this order: template access, then anonymous use (user id -1)
            // when unauthenticated requests are off, then the request license. Each check
            // redirects and returns.
            if (!WebUser.Templates.ContainsById(_templateId))
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoPageAccess");
                return;
            }
            if (WebUser.UserId == -1 && EmsParameters.AllowUnauthenticatedRequest == false)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoPageAccess");
                return;
            }
            if (!License.HasRequestLicense)
            {
                Obbevo.Web.Core.Utilities.RedirectToExpectedError("NoLicense");
                return;
            }

            // Help-text targets are set on normal requests and postbacks but skipped on callbacks.
            if (!Page.IsCallback)
            {
                CoreHelpText.ParentType = Obbevo.Web.Text.ParentTypes.WebTemplate;
                CoreHelpText.ParentId = _templateId;
                Master.SetDefaultHelpParentValues("VemsClassicRequestPopup",
                      Obbevo.Web.Text.ParentTypes.WebTemplate, _templateId);
            }

            if (!Page.IsPostBack)
            {
                // Any reservation and recurrence state left in session for this template is
                // cleared before the form is rebuilt.
                resetReservation();
                DataSet dsRules = ReservationsDatabase.ClassicRequestLoadData(_templateId, false);
                MakeReservationProcessTemplate rules = new MakeReservationProcessTemplate();

                // The object goes into session before Load fills it, and the session entry refers
                // to that same filled object.
                Session["RulesTemplate" + _templateId] = rules;
                rules.Load(dsRules.Tables["TemplateDetails"], dsRules.Tables["Parameters"]);

                Reservation res = new Reservation();
                res.RulesTemplate = rules;
                res.Udfs.LoadCollectionFromTables(dsRules.Tables["ReservationUdfs"], dsRules.Tables["ReservationUdfItems"]);

                // Column 0 is the option name and column 1 its value.
                foreach (DataRow row in dsRules.Tables["UserOptions"].Rows)
                {
                    _userOptions.Add(row[0].ToString(), row[1].ToString());
                }

                TemplateRules = JsonConvert.SerializeObject(new RoomRequestProcessTemplateModel(dsRules));

                // A saved favorite wins. If it is "-1" or empty, the saved "Facility" option is
                // used, then the template's default building. For example, no saved options and
                // DefaultBuildingId 12 gives "12".
                string favId = getDefault("Favorites", "-1");
                if (favId == "-1" || string.IsNullOrEmpty(favId))
                    favId = getDefault("Facility", rules.DefaultBuildingId.ToString());


                // Buildings are matched by their id as a string. With no match the form shows
                // NoPreference and sends "-1" as the default facility.
                var favFac = dsRules.Tables["Facilities"].AsEnumerable()
                                    .FirstOrDefault(b => b.Field<int>("BuildingId").ToString() == favId);

                var defaultFacilityName = favFac == null ? ScreenText.NoPreference : favFac.Field<string>("BuildingDescription");


                string defaultSetupTypeId = getDefault("SetupType", "-1");
                var defaultSetupType = dsRules.Tables["SetupTypes"].AsEnumerable()
                                              .FirstOrDefault(b => b.Field<int>("SetupTypeId").ToString() == defaultSetupTypeId);

                var defaultSetupTypeName = defaultSetupType == null ? ScreenText.NoPreference : defaultSetupType.Field<string>("SetupName");


                // The default slot length in minutes is used as the time-picker step; for example,
                // 9:00 to 10:30 gives 90. A zero result is sent as 1 below.
                double selectIncrement = 
                    rules.DefaultEndTime.Subtract(rules.DefaultStartTime).TotalMinutes;          

                // Service categories are built only when the template allows services and
                // NoEasyPass is false; otherwise the client receives an empty JSON array.
                var servicesJson = (bool)dsRules.Tables["TemplateDetails"].Rows[0]["ServicesPossible"] &&
                                   !(bool)dsRules.Tables["TemplateDetails"].Rows[0]["NoEasyPass"]
                    ? BuildServiceData(dsRules, res) : "[]";

                string defaultStart = getDefault("StartTime", rules.DefaultStartAsString);
                string defaultEnd = getDefault("EndTime", rules.DefaultEndAsString);

                // MinDate is never earlier than the user's today. Default start and end are sent
                // as minutes after midnight, so 1:30 PM becomes 810, and "0" is sent when the
                // value is empty. A template time zone of -1 falls back to the user's zone.
                // ShowRooms and AnchorTimes are sent as 1 or 0.
                var value = new
                {
                    MinDate = rules.FirstAllowedBookingDate.Date < WebUser.TodayForUser
                                  ? WebUser.TodayForUser.ToString("yyyy-MM-dd")
                                  : rules.FirstAllowedBookingDate.ToString("yyyy-MM-dd"),
                    SelectIncrement = selectIncrement == 0 ? 1 : selectIncrement,
                    DefaultStart = string.IsNullOrEmpty(defaultStart)
                                   ? "0"
                                   : (Obbevo.Core.Utilities.GetLocalizedTime(defaultStart)).TimeOfDay.TotalMinutes.ToString(),
                    DefaultEnd = string.IsNullOrEmpty(defaultEnd)
                                 ? "0"
                                 : (Obbevo.Core.Utilities.GetLocalizedTime(defaultEnd)).TimeOfDay.TotalMinutes.ToString(),
                    EventName = getDefault("EventName", rules.DefaultEventName),
                    MaxEventNameLength = res.RulesTemplate.GetParameter("MaxEventNameLength",
                                   EmsParameters.EventNameMaxLength),
                    Attendance = getDefault("Attendance",
                                            rules.GetParameter("VEMS_Reservations_DefaultAttendance",
                                                               EmsParameters.ReservationsDefaultAttendance).ToString()),
                    TermsAndConditions = rules.TermsAndConditions,
                    AreaList = dsRules.Tables["Areas"],
                    BuildingListHtml = BuildingsDataSource(dsRules.Tables["Facilities"]),
                    DefaultFacilityId = favFac == null ? "-1" : favId,
                    DefaultFacilityName = defaultFacilityName,
                    MaxSetupMinsRule =
                        res.RulesTemplate.GetParameter("VEMS_Reservations_SetupValidationRule",
                                       (int)EmsParameters.ReservationsSetupTypeValidationRule),
                    SetupTypeList = dsRules.Tables["SetupTypes"].AsEnumerable().Select(st => new { Value = st.Field<int>("SetupTypeId"), Name = st.Field<string>("SetupName") }),
                    DefaultSetupType = defaultSetupTypeId,
                    DefaultSetupTypeName = defaultSetupTypeName,
                    EventTypeList = dsRules.Tables["EventTypes"],
                    DefaultEventType = getDefault("EventType", rules.DefaultEventTypeId.ToString()),
                    TimezoneList = dsRules.Tables["TimeZones"],
                    DefaultTimezone = getDefault("Timezone", rules.DefaultTimezoneId == -1 ? WebUser.TimeZoneId.ToString() : rules.DefaultTimezoneId.ToString()),
                    ShowAvailability = rules.GetParameter("VEMS_ClassicRequest_ShowAvailability", EmsParameters.ClassicRequestShowAvailability),
                    ShowRooms = rules.GetParameter("VEMS_ClassicRequest_ShowRooms", EmsParameters.ClassicRequestShowRooms) ? 1 : 0,
                    AnchorTimes = rules.GetParameter("VEMS_Reservations_AnchorTimes", EmsParameters.ReservationsAnchorTimes) ? 1 : 0,
                    ShowAttendance = rules.GetParameter("VEMS_Reservations_ShowAttendance", EmsParameters.ReservationsShowAttendance),
                    ServiceJson = servicesJson,
                    CaptchaVisible = BasePage.IsCaptchaVisible(WebUser.UserId),
                    RoomResourceExclusions = BuildRoomResourceExclusions(dsRules.Tables["RoomResourceExclusions"])
                };

                // Both strings are public properties, so the page markup can write them out.
                PageData = JsonConvert.SerializeObject(value);
                UserDefinedFields = JsonConvert.SerializeObject(res.Udfs);
            }
        }

        private void resetReservation() {
            Session[resSessionKey] = null;
            Session[resSessionKey.Replace("Reservation", "ActiveRecurrence")] = null;
            Session[resSessionKey.Replace("Reservation", "ActiveRecurrenceOptions")] = null;
        }

        /// <summary>
        /// A stored option is returned even when its value is empty. Callers such as the facility
        /// and start/end defaults therefore check for empty themselves.
        /// </summary>
        private string getDefault(string key, string defaultValue) {
            if (_userOptions.ContainsKey(key))
                return _userOptions[key];

            return defaultValue;
        }

        private string BuildServiceData(DataSet cats, Reservation reservation)
        {
            // The reservation passes through so the helper can use its rules template and UDFs.
            return Helpers.ServicesHelper.GetCategoryJsonForRoomRequestLoad(cats, reservation);
        }

        /// <summary>
        /// Rows are grouped by RoomId, giving one entry per room with its distinct resource ids.
        /// For example, rows (5,1), (5,2), (5,1) and (8,3) give room 5 with [1,2] and room 8 with
        /// [3]. An empty table gives an empty list.
        /// </summary>
        private List<RoomResourceExclusion> BuildRoomResourceExclusions(DataTable RoomResourceExclusions)
        {
            List<RoomResourceExclusion> roomResourceExclusions = new List<RoomResourceExclusion>();
            if (RoomResourceExclusions.Rows.Count > 0)
            {
                foreach (var roomId in RoomResourceExclusions.AsEnumerable().Select(rre => rre.Field<int>("RoomId")).Distinct())
                {
                    var resources = RoomResourceExclusions.AsEnumerable().Where(rre => rre.Field<int>("RoomId") == roomId).Select(rre => rre.Field<int>("ResourceId")).Distinct().ToList();
                    roomResourceExclusions.Add(new RoomResourceExclusion() { RoomId = roomId, ResourceIds = resources });
                }
            }
            return roomResourceExclusions;
        }
        #endregion
    }
}
