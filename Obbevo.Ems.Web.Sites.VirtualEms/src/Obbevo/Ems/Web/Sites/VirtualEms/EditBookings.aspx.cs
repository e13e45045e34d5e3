/*
 * Lets a user shift the dates and times of bookings in one reservation. Page_Load needs a
 * ReservationId, and PopulateBookingToolsList fills the model. An empty EventName sends the user
 * to the NoAccessToItem error; otherwise the model, with a breadcrumb back to the reservation
 * summary, is serialized into jsonViewModel for the page script. Later changes come back as
 * callbacks, where RaiseCallbackEvent writes the selected ids to XML, calls UpdateBookings and
 * returns the refreshed booking list in the same model.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Web.Core;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Web.Text;
using System;
using System.Collections.Specialized;
using Newtonsoft.Json;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class EditBookings : BasePage, System.Web.UI.ICallbackEventHandler, IRegisterHolidays
    {
        /// <summary>
        /// Its ParentId is set to the process template id on first load.
        /// </summary>
        protected Obbevo.Web.Controls.HelpButton VEMSEditBookingsHelp;

        /// <summary>
        /// Stays empty unless a first load finds an event the user has rights to.
        /// </summary>
        protected string jsonViewModel = string.Empty;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Returns at once when DidSessionTimeout reports a timeout.
            if (DidSessionTimeout()) return;

            Int32 reservationId = -1;
            Int32 processTemplateId = -1;

            NameValueCollection querystring = Utilities.DecryptedQueryString;

            GetItemFromQueryString(ref reservationId, "ReservationId", querystring, false);
            GetItemFromQueryString(ref processTemplateId, "ProcessTemplateId", querystring, false);

            // A missing reservation id leads to the expected-error page; a missing process
            // template id is allowed and stays -1.
            if (reservationId == -1)
            {
                Utilities.RedirectToExpectedError("MissingOrInvalidExpectedQuerystring");
            }

            if (!Page.IsPostBack)
            {
                VEMSEditBookingsHelp.ParentId = processTemplateId;

                BookingToolsModel model = new BookingToolsModel();

                model.ReservationId = reservationId;
                model.ProcessTemplateId = processTemplateId;

                // The request model is sent as JSON and replaced by the server's reply, which
                // carries EventName and the booking list.
                model = JsonConvert.DeserializeObject<BookingToolsModel>(ServerApi.PopulateBookingToolsList(model));


                // If no event, user does not has rights 
                if (!string.IsNullOrEmpty(model.EventName))
                {
                    Master.SetDefaultHelpParentValues("VemsEditBookingsHelp", ParentTypes.WebTemplate, model.ProcessTemplateId);

                    // The reservation id comes from the reply, so the breadcrumb points at the
                    // reservation the server returned.
                    QSBuilder["ReservationId"] = model.ReservationId.ToString();

                    //set the breadcrumb link here
                    model.BreadcrumbLink = Utilities.BuildVirtualPath("ReservationSummary.aspx?" + QSBuilder.EncryptedString);

                    jsonViewModel = JsonConvert.SerializeObject(model);

                }
                else
                {
                    Utilities.RedirectToExpectedError("NoAccessToItem");
                }

            }
        }

        /// <summary>
        /// "updateBookings": the page script's BookingToolsModel (its selected bookings, change modes and amounts) applied
        /// through UpdateBookings; gives back the reservation's bookings with what happened to each.
        /// </summary>
        public override void RaiseCallbackEvent(string eventArgument)
        {
            base.RaiseCallbackEvent(eventArgument);
            if (ProcessCallback)
            {
                try
                {
                    // Only the "updateBookings" router is handled; other routers leave
                    // _callbackResult as it was.
                    if (_callbackParameters["router"].ToString() == "updateBookings")
                    {
                        var model = JsonConvert.DeserializeObject<BookingToolsModel>(_callbackParameters["model"].ToString());
                        var bookings = new System.Text.StringBuilder();
                        // Builds one booking element per selected id under a bookings root; for
                        // example, ids 4 and 9 give two elements with id attributes "4" and "9".
                        var writer = Obbevo.Core.XmlHelper.GetWriter(bookings, "bookings", false);
                        foreach (int id in model.SelectedBookingIds)
                        {
                            writer.WriteStartElement("booking");
                            writer.WriteAttributeString("id", id.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            writer.WriteEndElement();
                        }
                        Obbevo.Core.XmlHelper.CleanUpWriter(writer);

                        // HoursOrMinutes 0 means hours, converted to minutes: 2 becomes 120. Any
                        // other mode passes the number as it is. Missing specific start or end
                        // times are sent as DateTime.MinValue.
                        var result = ReservationsDatabase.UpdateBookings(model.ReservationId, bookings.ToString(), model.DateChangeMode, model.TimeChangeMode, model.NumberOfDays,
                            model.SpecificDate, model.HoursOrMinutes == 0 ? model.NumberOfHoursOrMinutes * 60 : model.NumberOfHoursOrMinutes,
                            model.SpecificStartTime ?? DateTime.MinValue, model.SpecificEndTime ?? DateTime.MinValue, model.TimeZoneId);
                        // The Bookings table of the result is mapped into BookingList, so the
                        // script gets the updated rows in the model it sent.
                        model.BookingList = AutoMapper.Mapper.DynamicMap<System.Data.IDataReader, System.Collections.Generic.List<BookingToolsBooking>>(result.Tables["Bookings"].CreateDataReader());
                        _callbackResult = JsonConvert.SerializeObject(model);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is turned into the callback result by HandleCallbackError.
                    _callbackResult = HandleCallbackError(ex, _callbackParameters);
                }
            }
        }

        public new Obbevo.Web.Core.BaseMasterPage Master
        {
            get { return (Obbevo.Web.Core.BaseMasterPage)base.Master; }
        }
    }
}
