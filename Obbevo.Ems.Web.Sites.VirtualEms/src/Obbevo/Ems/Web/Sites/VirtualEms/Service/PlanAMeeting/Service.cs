// SOAP client of the calendar-invitation web service (service.asmx at EmsParameters.PamWebServiceUrl),
// with the operations the portal calls; Reference.cs holds the proxy's delegates.
namespace Obbevo.Ems.Web.Sites.VirtualEms.Service.PlanAMeeting
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml;

    /// <remarks/>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ServiceSoap", Namespace = "http://tempuri.org/")]
    public class Service : SoapHttpClientProtocol
    {
        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/ExplodeDistributionList", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable ExplodeDistributionList(string userName, string password, string emailAddress, string calendarPath, string distributionListEmail, string distributionListName)
        {
            object[] results = this.Invoke("ExplodeDistributionList", new object[] { userName, password, emailAddress, calendarPath, distributionListEmail, distributionListName });
            return (DataTable)results[0];
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/GetAvailability", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetAvailability(string userName, string password, string emailAddress, string calendarPath, string[] attendeeEmails, DateTime startTime, DateTime endTime, int minuteIncrement, int bias, DateTime standardStart, int standardBias, DateTime daylightStart, int daylightBias, bool includeDetails, string[] attendeeNames, string timeZoneId)
        {
            object[] results = this.Invoke("GetAvailability", new object[] { userName, password, emailAddress, calendarPath, attendeeEmails, startTime, endTime, minuteIncrement, bias, standardStart, standardBias, daylightStart, daylightBias, includeDetails, attendeeNames, timeZoneId });
            return (XmlNode)results[0];
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/GetCalendarItem", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet GetCalendarItem(string userName, string password, string emailAddress, string calendarPath, string itemId, string changeKey, DateTime startTime)
        {
            object[] results = this.Invoke("GetCalendarItem", new object[] { userName, password, emailAddress, calendarPath, itemId, changeKey, startTime });
            return (DataSet)results[0];
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/LookupAttendee", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable LookupAttendee(string userName, string password, string emailAddress, string calendarPath, string searchText)
        {
            object[] results = this.Invoke("LookupAttendee", new object[] { userName, password, emailAddress, calendarPath, searchText });
            return (DataTable)results[0];
        }

        /// <remarks>The new meeting's ids: a table of one row, ItemId and ChangeKey (times in GMT).</remarks>
        [SoapDocumentMethod("http://tempuri.org/CreateMeetingAndSendInvitations", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable CreateMeetingAndSendInvitations(string userName, string password, string emailAddress, string calendarPath, string subject, string body, string location, DateTime startTime, DateTime endTime, string timeZoneId, string recurrenceRule, string[] attendeeEmails, string showTimeAs, int reminderMinutes, string attachmentName, string attachmentContentType, string attachmentBase64)
        {
            object[] results = this.Invoke("CreateMeetingAndSendInvitations", new object[] { userName, password, emailAddress, calendarPath, subject, body, location, startTime, endTime, timeZoneId, recurrenceRule, attendeeEmails, showTimeAs, reminderMinutes, attachmentName, attachmentContentType, attachmentBase64 });
            return (DataTable)results[0];
        }

        /// <remarks>A value left null (times DateTime.MinValue) stays as it was; gives the ids with the new ChangeKey.</remarks>
        [SoapDocumentMethod("http://tempuri.org/UpdateCalendarItem", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable UpdateCalendarItem(string userName, string password, string emailAddress, string calendarPath, string itemId, string changeKey, string subject, string body, string location, DateTime startTime, DateTime endTime, string timeZoneId, string[] attendeeEmails, bool sendToAll)
        {
            object[] results = this.Invoke("UpdateCalendarItem", new object[] { userName, password, emailAddress, calendarPath, itemId, changeKey, subject, body, location, startTime, endTime, timeZoneId, attendeeEmails, sendToAll });
            return (DataTable)results[0];
        }

        /// <remarks/>
        [SoapDocumentMethod("http://tempuri.org/CancelCalendarItem", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CancelCalendarItem(string userName, string password, string emailAddress, string calendarPath, string itemId, string changeKey)
        {
            this.Invoke("CancelCalendarItem", new object[] { userName, password, emailAddress, calendarPath, itemId, changeKey });
        }
    }

    /// <remarks/>
    public class AddReservationFromOutlookCompletedEventArgs : AsyncCompletedEventArgs { internal AddReservationFromOutlookCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class ExplodeDistributionListCompletedEventArgs : AsyncCompletedEventArgs { internal ExplodeDistributionListCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class GetAvailabilityCompletedEventArgs : AsyncCompletedEventArgs { internal GetAvailabilityCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class GetAvailabilityForFiltersCompletedEventArgs : AsyncCompletedEventArgs { internal GetAvailabilityForFiltersCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class GetCalendarItemCompletedEventArgs : AsyncCompletedEventArgs { internal GetCalendarItemCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class GetFiltersForTemplateCompletedEventArgs : AsyncCompletedEventArgs { internal GetFiltersForTemplateCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class LookupAttendeeCompletedEventArgs : AsyncCompletedEventArgs { internal LookupAttendeeCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class OutlookApplyBuildingCategoryRestrictionCompletedEventArgs : AsyncCompletedEventArgs { internal OutlookApplyBuildingCategoryRestrictionCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class OutlookBillingReferenceSearchCompletedEventArgs : AsyncCompletedEventArgs { internal OutlookBillingReferenceSearchCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
    /// <remarks/>
    public class OutlookEditBookingLoadDataCompletedEventArgs : AsyncCompletedEventArgs { internal OutlookEditBookingLoadDataCompletedEventArgs(Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { } }
}
