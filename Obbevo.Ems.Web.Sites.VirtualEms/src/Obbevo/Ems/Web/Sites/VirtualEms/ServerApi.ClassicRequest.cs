namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Linq;
    using System.Threading;
    using System.Web.Services;
    using System.Web.UI;
    using DevExpress.Web;
    using Newtonsoft.Json;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.UserDefinedFields;
    using Obbevo.Ems.Web.Sites.VirtualEms.Facilities;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
    using Obbevo.Ems.Web.Sites.VirtualEms.Security;
    using Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders;
    using Obbevo.Security;
    using Resources;

    /// <summary>
    /// The request form's (ClassicRequestForm.aspx) web methods: the buildings of an area, the availability check and
    /// the saving of the request. Each serves a template once the form has kept its rules in the session
    /// (RulesTemplate + id), which it does only after its licence, template and guest checks; the request is given as
    /// a ClassicRequestSaveModel in JSON, its answers as the form's UserDefinedFields and its services as service
    /// orders. The answer is JSON: a Message to show, or the result.
    /// </summary>
    public partial class ServerApi
    {
        [WebMethod(EnableSession = true)]
        public string ClassicRequestAreaChange(int templateId, int areaId)
        {
            if (classicRequestRules(templateId) == null)
                return classicRequestMessage(Messages.YourSessionTimedOut);
            // The data method reads the web user from the thread, as on the pages.
            Thread.CurrentPrincipal = new ObbevoPrincipal(BasePage.GetIdentityForStaticContext());
            DataSet ds = FacilitiesDatabase.ClassicRequestAreaChange(areaId, templateId);
            return JsonConvert.SerializeObject(new { Buildings = BasePage.BuildingsDataSource(ds.Tables["Buildings"]) });
        }

        [WebMethod(EnableSession = true)]
        public string ClassicRequestCheckAvailability(int templateId, string request, int timezoneId)
        {
            var model = JsonConvert.DeserializeObject<ClassicRequestSaveModel>(request);
            string message = classicRequestRules(templateId) == null ? Messages.YourSessionTimedOut : classicRequestTimesMessage(model);
            if (message != null)
                return classicRequestMessage(message);
            DataSet ds = ReservationsDatabase.ClassicRequestCheckAvailability(model.BuildingId, null, templateId, model.Start, model.End, timezoneId,
                classicRequestDatesXml(model), model.SetupTypeId, EmsParameters.RowCount);
            var rooms = new RoomsCollection<AvailabilityRoom>();
            rooms.LoadCollectionFromTable(ds.Tables["Availability"]);
            var result = rooms.Cast<AvailabilityRoom>().Select(room =>
            {
                room.LoadConflicts(ds.Tables["Conflicts"]);
                return new { room.Id, room.Display, room.Capacity, Available = room.Conflicts.Count == 0 };
            }).ToList();
            return JsonConvert.SerializeObject(new { Message = result.Any(r => r.Available) ? Messages.RequestedRoomAvailable : Messages.NoSpaceAvailable, Rooms = result });
        }

        [WebMethod(EnableSession = true)]
        public string SaveClassicRequest(int templateId, string request, string udfs, string serviceOrders, bool termsAccepted, string captchaName, string captchaAnswer)
        {
            MakeReservationProcessTemplate rules = classicRequestRules(templateId);
            VirtualIdentity user = BasePage.GetIdentityForStaticContext();
            var model = JsonConvert.DeserializeObject<ClassicRequestSaveModel>(request);
            var answers = JsonConvert.DeserializeObject<UserDefinedFieldsCollection>(udfs ?? "[]");
            UserDefinedField unanswered = answers.FirstOrDefault(u => u.Required && string.IsNullOrWhiteSpace(u.Answer));

            string message = rules == null ? Messages.YourSessionTimedOut : classicRequestTimesMessage(model);
            if (message == null && string.IsNullOrWhiteSpace(model.EventName))
                message = string.Format(Messages.IsRequiredFormat, ScreenText.EventName);
            if (message == null && unanswered != null)
                message = string.Format(Messages.IsRequiredFormat, unanswered.Prompt);
            if (message == null && !string.IsNullOrEmpty(rules.TermsAndConditions) && !termsAccepted)
                message = Messages.AgreeToTerms;
            if (message == null && BasePage.IsCaptchaVisible(user.UserId) && !classicRequestCaptchaAnswered(captchaName, captchaAnswer))
                message = Messages.EnterValidCode;
            if (message != null)
                return classicRequestMessage(message);

            var reservation = new Reservation
            {
                RulesTemplate = rules,
                EventName = model.EventName.Trim(),
                EventTypeId = model.EventTypeId,
                GroupName = model.GroupName,
                ContactName = model.ContactName,
                Phone = model.Phone,
                Fax = model.Fax,
                EmailAddress = model.EmailAddress,
                BuildingId = model.BuildingId,
                RoomId = model.RoomId,
                SetupTypeId = model.SetupTypeId,
                SetupCount = model.SetupCount,
                Udfs = answers,
                ServiceOrders = JsonConvert.DeserializeObject<ServiceOrdersCollection>(serviceOrders ?? "[]")
            };
            int webRequestId = ReservationsDatabase.SaveWebRequest(reservation, model.Start, model.End, classicRequestDatesXml(model), user);
            return JsonConvert.SerializeObject(new { WebRequestId = webRequestId, Url = Obbevo.Web.Core.Utilities.BuildVirtualPath("WebRequestThankYou.aspx") });
        }

        /// <summary>
        /// The rules the form kept for the template, or null when this session has not opened the form on it.
        /// </summary>
        private MakeReservationProcessTemplate classicRequestRules(int templateId)
        {
            return Session["RulesTemplate" + templateId] as MakeReservationProcessTemplate;
        }

        /// <summary>
        /// Whether the answer is the one the form's captcha control asked for: the control, under the name it has on the
        /// form, takes the answer as its posted value and checks it.
        /// </summary>
        private static bool classicRequestCaptchaAnswered(string captchaName, string captchaAnswer)
        {
            var captcha = new ASPxCaptcha { ID = captchaName };
            ((IPostBackDataHandler)captcha).LoadPostData(captchaName, new NameValueCollection { { captchaName, captchaAnswer } });
            return captcha.IsValid;
        }

        private static string classicRequestTimesMessage(ClassicRequestSaveModel model)
        {
            if (model.Dates == null || model.Dates.Count == 0)
                return Messages.DateAndTimeAreRequired;
            return model.End <= model.Start ? Messages.ReservationEndTimeCannotBeBeforeStartTime : null;
        }

        private static string classicRequestDatesXml(ClassicRequestSaveModel model)
        {
            return WebUtilities.BuildDatesXml(null, string.Join(",", model.Dates.Select(d => d.ToShortDateString())));
        }

        private static string classicRequestMessage(string message)
        {
            return JsonConvert.SerializeObject(new { Message = message });
        }
    }
}
