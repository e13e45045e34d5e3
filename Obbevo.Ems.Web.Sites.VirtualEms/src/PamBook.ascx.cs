/*
 * Renders a free/busy grid of meeting attendees for the reservation held in session under a key
 * built from TemplateId. On first load it wires the hour-step buttons and registers the client IDs
 * that page script needs. BindBook builds the hour header, makes sure the reservation lists an
 * "All Attendees" entry and the current user, and asks the PAM service for availability over the
 * book's range. It then copies each returned free/busy string onto the matching attendee, writes
 * the reservation back to session and renders one row of event bars per attendee.
 * BuildBookCallback runs the same binding and returns the display date, start and rendered HTML as
 * JSON pairs; service errors hide the grid, show an error message and clear PamConfigOk.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.Data;
using System.Xml;
using System.Net;
using System.Text;
using System.Globalization;
using System.Collections.Specialized;

using Obbevo.Ems.Web.Sites.VirtualEms.Service.PlanAMeeting;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms;

using Obbevo.ExceptionHandling;

public partial class Controls_PamBook : Obbevo.Ems.Web.Sites.VirtualEms.BookBase
{
    /// <summary>
    /// Slot size in minutes. The same value goes to the availability request and to
    /// ConvertFreeBusyToEvents, so the returned data and its conversion into events agree on slot
    /// length.
    /// </summary>
    int _minuteIncrement = 15;
    // ReSharper disable once InconsistentNaming
    protected HtmlGenericControl pamBookHolder;
    // ReSharper disable once InconsistentNaming
    protected HtmlGenericControl PamDateHolders;
    // ReSharper disable InconsistentNaming
    protected ImageButton movePreviousDay;
    protected ImageButton moveNextDay;
    // ReSharper restore InconsistentNaming
    protected HtmlGenericControl hoursHolder;
    // ReSharper disable once InconsistentNaming
    protected ImageButton movePrevious;
    // ReSharper disable once InconsistentNaming
    protected ImageButton moveNext;
    // ReSharper disable once InconsistentNaming
    protected Literal HoursLabel;
    // ReSharper disable once InconsistentNaming
    protected Obbevo.Web.Controls.LocalizableLabel OnDateLabel;
    // ReSharper disable once InconsistentNaming
    protected PlaceHolder BookHeaderContainer;
    // ReSharper disable once InconsistentNaming
    protected PlaceHolder BookContent;
    // ReSharper disable once InconsistentNaming
    protected HtmlGenericControl pamErrorHolder;
    // ReSharper disable once InconsistentNaming
    protected Label pamErrorMessage;

    /// <summary>
    /// -1 marks the width as not yet computed; it is worked out on first read and then kept for the
    /// life of the control.
    /// </summary>
    int _attendeeColumnWidth = -1;
    private int attendeeColumnWidth
    {
        get
        {
            // The attendee column takes whatever percentage the hour blocks leave over. For
            // example, a timeBlockWidth of 7 with 12 hours shown gives 100 - 84 = 16.
            if (_attendeeColumnWidth == -1)
                _attendeeColumnWidth = 100 - timeBlockWidth * EmsParameters.BookNumberOfHoursToDisplay;
            return _attendeeColumnWidth;
        }
    }

    /// <summary>
    /// Formatted with the invariant culture because the value is written into markup and style
    /// widths.
    /// </summary>
    public string AttendeeWidth => attendeeColumnWidth.ToString(CultureInfo.InvariantCulture);

    public int TemplateId { get; set; }
    /// <summary>
    /// Event bars below use this same offset as their left edge, so the time blocks start just
    /// right of the attendee column.
    /// </summary>
    protected override int OffsetToTimeBlocks => attendeeColumnWidth;

    private bool _isManageAttendees;

    public bool IsManageAttendees
    {
        get => _isManageAttendees;

        set => _isManageAttendees = value;
    }

    /// <summary>
    /// Initialize runs on every load, but button wiring, script registration and the hours label
    /// are set only on the first request, not on postbacks.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        Initialize();

        OnDateLabel.Attributes.Add("aria-live", "polite");
        OnDateLabel.Attributes.Add("aria-atomic", "true");

        if (!IsPostBack)
        {
            // With 24 hours shown the whole day is visible, so the hour-step buttons are hidden;
            // otherwise each button shifts the book by that many hours, backward or forward.
            if (EmsParameters.BookNumberOfHoursToDisplay == 24)
            {
                movePrevious.Visible = false;
                moveNext.Visible = false;
            }
            else
            {
                movePrevious.OnClientClick = "return movePamBook(-" + EmsParameters.BookNumberOfHoursToDisplay + ")";
                moveNext.OnClientClick = "return movePamBook(" + EmsParameters.BookNumberOfHoursToDisplay + ")";
            }

            // The date bar spans the hour blocks plus the attendee column, so it lines up with the
            // grid rows.
            PamDateHolders.Style.Add(HtmlTextWriterStyle.Width, (bookWidth + attendeeColumnWidth) + "%");

            var sb = new StringBuilder();
            // Publishes the rendered client IDs as script variables, because ASP.NET can change
            // the IDs that client script has to look up.
            sb.AppendFormat("var sAttendeeBookDateLabelId = '{0}',", OnDateLabel.ClientID);
            sb.AppendFormat("sMoveNextId = '{0}',", moveNext.ClientID);
            sb.AppendFormat("sMoveNextDayId = '{0}',", moveNextDay.ClientID);
            sb.AppendFormat("sMovePreviousId = '{0}',", movePrevious.ClientID);
            sb.AppendFormat("sMovePreviousDayId = '{0}';", movePreviousDay.ClientID);
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "ClientIds", sb.ToString(), true);

            HoursLabel.Text = String.Format(CultureInfo.CurrentCulture, Resources.ScreenText.NumberHours, EmsParameters.BookNumberOfHoursToDisplay);
        }
    }

    /// <summary>
    /// Uses the given date together with the configured daily start time.
    /// </summary>
    public void SetBookStart(DateTime startTimeOfBook)
    {
        _startDate = startTimeOfBook;
        setDates(_startDate, EmsParameters.BookStartTime);
    }

    public void SetBookStartTime(DateTime startTimeOfBook)
    {
        // Cuts the time back to the whole hour, e.g. 09:45:30 becomes 09:00:00; that hour is then
        // used as the book's start time of day.
        startTimeOfBook = new DateTime(startTimeOfBook.Year, startTimeOfBook.Month, startTimeOfBook.Day, startTimeOfBook.Hour, 0, 0);
        _startDate = startTimeOfBook;
        setDates(_startDate, startTimeOfBook.TimeOfDay);
    }

    /// <summary>
    /// Read from session once and cached for the rest of the request; it is null when the key holds
    /// nothing or holds a value that is not a Reservation.
    /// </summary>
    private Reservation _activeReservation;
    private Reservation activeReservation
    {
        get
        {
            if (_activeReservation == null)
            {
                _activeReservation = Session[resSessionKey] as Reservation;
            }
            return _activeReservation;
        }
    }

    private Service pam
    {
        get
        {
            // The hosting page must be a BasePage; otherwise the cast throws.
            return ((BasePage) Page).PamService;
        }
    }

    public void BindBook(int timezoneId)
    {
        // Copies the range set by setDates into the base book bounds that the header, the request
        // and the bars all use.
        BookStart = _startDate;
        BookEnd = _endDate;

        // Time-zone offsets are worked out for the book's start date and sent with the
        // availability request.
        var tz = new EmsTimeZone(_startDate, timezoneId);

        _timezoneDisplay = tz.TimezoneName;
        OnDateLabel.Text = displayDate;

        bindHeader();
        // With no reservation in session only the header is rendered; the body stays empty.
        if (activeReservation != null)
        {
            // Add an attendee labeled "All Attendees" that loads all attendees
            if (!activeReservation.Attendees.ContainsEmail("All Attendees"))
                activeReservation.Attendees.Add(new PamAttendee("All Attendees", "All Attendees", false, false));

            // Add the current Provider User as an Attendee - (ensuring such is not already "ReservedBy")
            if (!activeReservation.Attendees.ContainsEmail(((BasePage) Page).WebUser.EmailAddress))
            {
                // The current user is added once; an attendee who already has the user's email
                // address is left as it is.
                activeReservation.Attendees.Add(new PamAttendee(((BasePage)Page).WebUser.Name, ((BasePage)Page).WebUser.EmailAddress, false));
            }

            if (EmsParameters.PamProvider == PamProviders.ExchangePre2007Provider)
            {
                // Walks backward so that each RemoveAt plus Add only changes positions already
                // visited. For example, in [A(no email), B, C(no email)], C and then A are
                // replaced, giving [B, C', A'], and each original entry is checked once.
                for (int i = activeReservation.Attendees.Count - 1; i >= 0; i--)
                {
                    if (activeReservation.Attendees[i].Email.Length == 0)
                    {
                        PamAttendee roomResource = new PamAttendee(activeReservation.Attendees[i].DisplayName, activeReservation.Attendees[i].Email, true);
                        // Entries without an email address get a fixed free/busy string in place
                        // of service data.
                        roomResource.FreeBusyInfo = "4444444444444444444444444444444444444444444444444444444444444444";
                        activeReservation.Attendees.RemoveAt(i);
                        activeReservation.Attendees.Add(roomResource);
                    }
                }
            }
            // Sorted before the request, so the email and name lists sent to the service and the
            // later matching of results both follow this order.
            activeReservation.Attendees.Sort();

            try
            {
                // Sends the service credentials, the current user, the attendees' emails and
                // names, the book range, the slot size and the time-zone offsets.
                XmlNode xmlResult = pam.GetAvailability(EmsParameters.PamUserName, EmsParameters.PamPassword,
                                                        ((BasePage)Page).WebUser.EmailAddress, ((BasePage)Page).WebUser.CalendarPathText, 
                                                        activeReservation.Attendees.EmailsForFreeBusy, BookStart, BookEnd,     
                                                        _minuteIncrement, tz.Bias, tz.StandardStart, tz.StandardBias, tz.DaylightStart, tz.DaylightBiasFromStandard, false,
                                                        activeReservation.Attendees.NamesForFreeBusy, tz.TimeZoneId);

                if (xmlResult == null)
                {
                    // A null result shows the error panel and returns before any rows are
                    // rendered; unlike the catch blocks below, it leaves PamConfigOk unchanged.
                    pamBookHolder.Visible = false;
                    pamErrorMessage.Text = Resources.Errors.PamBookProblem;
                    pamErrorHolder.Visible = true;
                    return;
                }

                var xmlAttendees = new XmlDocument();
                // The result's inner XML is loaded as its own document; the lookups below match
                // elements by qualified name, including the "a:" prefix.
                xmlAttendees.LoadXml(xmlResult.InnerXml);

                XmlNodeList displayNames = xmlAttendees.GetElementsByTagName("a:displayname");
                XmlNodeList emails = xmlAttendees.GetElementsByTagName("a:email");
                XmlNodeList freeBusyInfo = xmlAttendees.GetElementsByTagName("a:fbdata");

                // Free/busy entry i goes with display name i. When the counts are equal, email i
                // identifies the attendee. When they differ, the first entry is taken to be "All
                // Attendees" and later entries use email i-1. For example, 3 names and 2 emails
                // map to All Attendees, emails[0] and emails[1].
                for (int i = 0; i < displayNames.Count; i++)
                {
                    PamAttendee attendee;
                    if (i == 0)
                    {
                        // This is because "All Attendees" might not be the first attendee - since sorted alphabetically
                        if (displayNames.Count == emails.Count)
                        {
                            attendee = activeReservation.Attendees.GetAttendeeFromEmail(emails[i].InnerText);
                        }
                        else
                        {
                            attendee = activeReservation.Attendees.GetAttendeeFromEmail("All Attendees");
                        }

                    } 
                    else if (displayNames.Count == emails.Count)
                    {
                        attendee = activeReservation.Attendees.GetAttendeeFromEmail(emails[i].InnerText);
                    }
                    else
                    {
                        attendee = activeReservation.Attendees.GetAttendeeFromEmail(emails[i - 1].InnerText);
                    }

                    // Results whose email matches no attendee in the reservation are dropped.
                    if (attendee != null)
                        attendee.FreeBusyInfo = freeBusyInfo[i].InnerText;
                }

                // Update Session in favor of new Attendees and Free-Busy info    
                Session[resSessionKey] = activeReservation;

                bindBookCore();
            }
            catch (WebException wex)
            {
                logPamCallError(wex, tz);
            }
            catch (System.Web.Services.Protocols.SoapException spex)
            {
                logPamCallError(spex, tz);
            }
            catch (NullReferenceException nex)
            {
                logPamCallError(nex, tz);
            }
        }
    }

    /// <summary>
    /// Logs the request parameters next to the exception, then swaps the grid for the error message
    /// and marks the configuration as failed so that PamConfigOk reports it. Called only from
    /// BindBook, after activeReservation has been checked for null.
    /// </summary>
    private void logPamCallError(Exception errorCallingPam, EmsTimeZone tz)
    {
        NameValueCollection nvp = new NameValueCollection();
        nvp.Add("Auth Account", EmsParameters.PamUserName);
        nvp.Add("Emails", activeReservation.Attendees.EmailsForFreeBusyDelimitedList);
        nvp.Add("Book Start", BookStart.ToString());
        nvp.Add("Book End", BookEnd.ToString());
        nvp.Add("_minuteIncrement", _minuteIncrement.ToString());
        nvp.Add("bias", tz.Bias.ToString());
        nvp.Add("standardStart", tz.StandardStart.ToString());
            
            nvp.Add("daylightStart", tz.DaylightStart.ToString());
        nvp.Add("daylightBiasFromStandard", tz.DaylightBiasFromStandard.ToString());

        nvp.Add("For User", ((BasePage) Page).WebUser.EmailAddress);
        ExceptionPrep.LogError(errorCallingPam, "Attendee Book", "Error Calling to get availability", nvp);

        pamBookHolder.Visible = false;
        pamErrorMessage.Text = Resources.Errors.PamBookProblem;
        pamErrorHolder.Visible = true;
        _pamConfigOk = false;
    }

    private bool _pamConfigOk = true;
    public bool PamConfigOk => _pamConfigOk;

    private void bindHeader()
    {
        // Adds one value per hour from BookStart up to, but not including, BookEnd; 08:00 to 12:00
        // gives 08, 09, 10 and 11.
        for (DateTime timeValue = BookStart; timeValue < BookEnd; timeValue = timeValue.AddHours(1))
            _timeValues.Add(timeValue);

        var sb = new StringBuilder();

        sb.Append("<div class=\"z zi\" >");
        // The header's first cell has the same width as the attendee column in the rows below.
        sb.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"c bp\" style=\"width:{0}%\">{1}</div>", attendeeColumnWidth, Resources.ScreenText.Attendees);

        buildTimeCells(sb, 0, true);

        sb.Append("</div>");

        BookHeaderContainer.Controls.Add(new LiteralControl(sb.ToString()));
    }

    private void bindBookCore()
    {
        var sb = new StringBuilder();

        sb.Append("<div class=\"pamAttendees\">");
        bindAttendees(sb);
        sb.Append("</div>");

        BookContent.Controls.Add(new LiteralControl(sb.ToString()));
    }

    /// <summary>
    /// Reads a Guid string from the "toRemove" parameter, finds that attendee and removes by its
    /// email; a value that is not in Guid format makes the Guid constructor throw.
    /// </summary>
    public void RemoveAttendeeCallback(PamAttendeesCollection removeFrom, Dictionary<string, object> callbackParameters)
    {
        removeFrom.RemoveByEmail(removeFrom.GetByGuid(new Guid(callbackParameters["toRemove"].ToString())).Email);
    }

    private void bindAttendees(StringBuilder sb)
    {
        int count = 0;
        // False only for the first row; set after each row so that later rows are told to draw a
        // border above.
        bool displayBorderAbove = false;
        foreach (PamAttendee attendee in activeReservation.Attendees)
        {
            count++;

            sb.Append("<div class=\"ar\" >");
            if (!isIE6)
                sb.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"g\" style=\"width:{0}%;\"></div>", totalBookWidth);

            sb.AppendFormat("<div class=\"t r rw{0}\" >", (count == activeReservation.Attendees.Count && isIE6 ? " gb" : ""));

            #region Remove Attendee Link

            sb.Append("<div class=\"f iw\">");

            // Case-insensitive comparison, so the current user gets a blank cell in place of a
            // remove button.
            if (StringComparer.OrdinalIgnoreCase.Compare(attendee.Email, ((BasePage)Page).WebUser.EmailAddress) != 0)
            {
                sb.AppendFormat("<img class=\"f\" alt=\"{0}\" src=\"{1}btn-remove.png\" title=\"{0}\" onclick='return removeAttendee(\"{2}\");' />", Resources.ScreenText.RemoveAttendee, Obbevo.Web.Core.Utilities.PathToImages, attendee.AttendeeGuid);
            }
            else
            {
                sb.Append("&nbsp;");
            }
            sb.Append("</div>");

            #endregion

            #region Display Name

            sb.Append("<div class=\"f lw\">");

            // The name is HTML-encoded before it is written into both the title attribute and the
            // text.
            string encodedDisplayName = HttpUtility.HtmlEncode(attendee.DisplayName);
            if (attendee.IsDistributionList)
            {
                // Distribution lists get a link that asks the page to expand the group into its
                // members; other attendees get plain text.
                sb.AppendFormat("<a class=\"sm rl f h\" href=\"#\" onclick='return explodeGroup(\"{1}\")' >{0}</a>", encodedDisplayName, attendee.AttendeeGuid);
            }
            else
            {
                sb.AppendFormat("<span class=\"rl f h\" title=\"{0}\">{0}</span>", encodedDisplayName);
            }
            sb.Append("</div>");

            #endregion

            sb.Append("</div>");

            // Builds this attendee's events from its free/busy data, starting at BookStart with
            // the same slot size as the request.
            attendee.ConvertFreeBusyToEvents(BookStart, _minuteIncrement);

            for (int i = 0, icnt = attendee.AttendeeEvents.Count; i < icnt; i++)
            {
                PamAttendeeEvent evt = attendee.AttendeeEvents[i];
                DateTime eventStart = evt.EventStart;
                DateTime eventEnd = evt.EventEnd;

                double barWidth = buildBarWidth(eventStart, eventEnd);
                double orientation = getLeftOfBar(eventStart);

                // Any availability type not matched below keeps the unavailable colour; Free gets
                // no colour class.
                string css = "unavailableColor";

                switch (evt.AvailableType)
                {
                    case PamAvailabilityType.Busy:
                        css = "busyColor";
                        break;
                    case PamAvailabilityType.OutOfOffice:
                        css = "oofColor";
                        break;
                    case PamAvailabilityType.Free:
                        css = "";
                        break;
                    case PamAvailabilityType.Tentative:
                        css = "tentativeColor";
                        break;
                    case PamAvailabilityType.Unavailable:
                        css = "unavailableColor";
                        break;
                    // ReSharper disable once RedundantEmptySwitchSection
                    default:
                        break;
                }

                // Left position and width are percentages of the row, with the left edge shifted
                // past the attendee column.
                sb.AppendFormat(CultureInfo.InvariantCulture, "<div class=\"e eb {2}\" style=\"left:{0}%;width:{1}%\">&nbsp;</div>", attendeeColumnWidth + orientation, barWidth, css);
            }

            BuildRequestBarsAndTimeBlocks(sb, activeReservation.Attendees.Count, displayBorderAbove);

            // Only the last row gets the bottom border.
            if (count == activeReservation.Attendees.Count)
            {
                AddBottomBorder(sb);
            }

            sb.Append("</div>");
            displayBorderAbove = true;
        }
    }

    /// <summary>
    /// Wraps the pairs in braces so the callback returns one JSON object.
    /// </summary>
    public string BuildBookCallback(DateTime bookStarting, int timezoneId)
    {
        var sb = new StringBuilder();
        sb.Append("{");
        BuildBookCallback(bookStarting, timezoneId, sb);
        sb.Append("}");
        return sb.ToString();
    }

    public void ExplodeGroup(PamAttendeesCollection attendees, Dictionary<string, object> callbackParameters)
    {
        // The group is chosen by the Guid in the "groupToExplode" parameter and then expanded by
        // its email and display name.
        PamAttendee group = attendees.GetByGuid(new Guid(callbackParameters["groupToExplode"].ToString()));
        ExplodeGroup(group.Email, group.DisplayName);
    }

    public void ExplodeGroup(string groupToExplode, string groupToExplodeName)
    {
        BasePage page = (BasePage) Page;
        Reservation reservation = Session[resSessionKey] as Reservation;
        // The service returns the group's members as rows with DisplayName, Email and
        // IsDistributionList columns; nested lists stay flagged, so they can be expanded again
        // later.
        DataTable explodedGroup = page.PamService.ExplodeDistributionList(EmsParameters.PamUserName, EmsParameters.PamPassword, HttpUtility.HtmlDecode(page.WebUser.EmailAddress), page.WebUser.CalendarPathText, groupToExplode, groupToExplodeName);

        // The group entry itself is removed before its members are added.
        activeReservation.Attendees.RemoveByEmail(groupToExplode);

        foreach (DataRow row in explodedGroup.Rows)
        {
            PamAttendee attendee = new PamAttendee(row["DisplayName"].ToString(), row["Email"].ToString(), Obbevo.Core.Utilities.GetBool(row["IsDistributionList"]));
            // Members whose email is already in the reservation are skipped, so expanding the same
            // group twice adds no duplicates.
            if (!reservation.Attendees.ContainsEmail(attendee.Email))
                reservation.Attendees.Add(attendee);
        }

        Session[resSessionKey] = reservation;
    }

    /// <summary>
    /// The Reservation bag key name (TemplateId Variable)
    /// </summary>
    private string resSessionKey => "Reservation" + TemplateId.ToString();


    public void BuildBookCallback(DateTime bookStarting, int timezoneId, StringBuilder sb)
    {
        // Sets the range from the requested start before binding; the JSON pairs below then read
        // the HTML that BindBook put into the two containers.
        setDates(bookStarting);
        BindBook(timezoneId);

        WebUtilities.BuildJsonPair("pamDisplayDate", displayDate, sb);
        WebUtilities.BuildJsonPair("pamBookDate", Obbevo.Core.Utilities.GetLocalizedDateWithDay(_startDate), sb);
        WebUtilities.BuildJsonPair("pamOnTime", _startDate.ToShortTimeString(), sb);
        WebUtilities.BuildJsonPair("pamHeaderHtml", BookHeaderContainer, sb);
        WebUtilities.BuildJsonPair("pamBookHtml", BookContent, sb);
    }
}
