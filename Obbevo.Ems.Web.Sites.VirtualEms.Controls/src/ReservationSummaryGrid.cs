/*
 * Renders reservation bookings and, while each data row is bound, decides the row's look and every
 * action button on it. Rows with a positive BookingCheck are marked with a CSS class and a warning
 * image. Each button is then hidden or given an Obbevo.RS client call, based on flags from the
 * row, IsPam, IsVideoConference, the current UTC time and EmsParameters. One SecureQueryString is
 * shared by the edit, group-edit and add-services links and is cleared before each use. Because
 * the query-string key names, ProcesssTemplateId and EditLocationAltText are read during binding,
 * they must be set before DataBind runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Obbevo.Security;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controls
{
    /// <summary>
    /// Reservation bookings grid; per row it decides which action buttons appear and wires each to
    /// a Obbevo.RS client function. Visibility rules differ for PAM and video-conference
    /// listings.
    /// </summary>
    public class ReservationSummaryGrid : ObbevoGridView                                                    
    {

       #region VARIABLES AND THEIR PROPERTIES
        private ObbevoPrincipal _currentUser;
        /// <summary>
        /// Shared across all rows and buttons. Each builder clears it before adding keys, so one
        /// link never carries another link's values.
        /// </summary>
        private SecureQueryString _qs = new SecureQueryString();

        /// <summary>
        /// Defaults to 3. When IsVideoConference is false, the index must be a valid position in
        /// Columns, because each data row hides that column.
        /// </summary>
        int _hostColumnIndex = 3;
        public int HostColumnIndex
        {
            get { return _hostColumnIndex; }
            set { _hostColumnIndex = value; }
        }

        /// <summary>
        /// When either IsPam or IsVideoConference is true, the cancel and end-now buttons are
        /// always hidden, and editing a non-catering booking is hidden too. Both flags are read on
        /// every row.
        /// </summary>
        public bool IsPam { get; set; }
        public bool IsVideoConference { get; set; }

        /// <summary>
        /// Read lazily from Thread.CurrentPrincipal and cached once it resolves to an
        /// ObbevoPrincipal. The role checks in OnRowDataBound call IsInRole on it directly, so a
        /// principal must be in place during binding.
        /// </summary>
        private ObbevoPrincipal currentUser
        {
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = System.Threading.Thread.CurrentPrincipal as ObbevoPrincipal;
                }
                return _currentUser;
            }
        }

        public bool HasHotelingLicense { get; set; }
        public int ProcesssTemplateId { get; set; }
        /// <summary>
        /// These constants are the key names written into the encrypted query strings. If one is
        /// left unset, its value is stored under a null key in _qs.
        /// </summary>
        public string ProcessTemplateQueryStringConstant { get; set; }
        public string BookingQueryStringConstant { get; set; }
        public string ReservationQueryStringConstant { get; set; }
        public string GmtStartQueryStringConstant { get; set; }
        /// <summary>
        /// Used as the alternate text and tooltip of the edit button on catering rows, only in PAM
        /// or video-conference mode.
        /// </summary>
        public string EditLocationAltText { get; set; }
        #endregion


        #region EVENTS
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            switch (e.Row.RowType)
            {
                case DataControlRowType.DataRow:
                    ReservationSummaryBooking row = e.Row.DataItem as ReservationSummaryBooking;
                    // The data item must be a ReservationSummaryBooking. Any BookingCheck above
                    // zero marks the row as a problem booking.
                    var bookingcheck =  row.BookingCheck > 0 ;
                    // Gives the row a client-side id built from its data key, so key 42 becomes
                    // "row42". DataKeyNames must be set, because DataKeys is indexed by row.
                    e.Row.Attributes.Add("id", "row" + DataKeys[e.Row.RowIndex].Value.ToString());
                    if(bookingcheck)
                    {
                        int count =0;
                        foreach (TableCell item in e.Row.Cells)
                        {
                            // The first cell keeps its own style, and every later cell gets
                            // problemWithBooking.
                            if (count > 0)
                            {
                                item.CssClass = ("problemWithBooking");
                            }
                            count ++;

                        }
                    }
                    (e.Row.FindControl("WarningImage") as Image).Visible= bookingcheck;

                   
                    ImageButton cancelBooking = e.Row.FindControl("CancelBookingButton") as ImageButton;
                    if (cancelBooking != null)
                    {
                        // The client script is attached only when cancelling is allowed. The PAM
                        // or video-conference check below can still hide the button afterwards.
                        if (!row.AllowCancel)
                        {
                            cancelBooking.Visible = false;
                       }
                        else
                        {
                            cancelBooking.OnClientClick = "return Obbevo.RS.cb(" + row.Id.ToString() + ");";
                        }

                        if (IsPam || IsVideoConference)
                        {
                            cancelBooking.Visible = false;
                        }
                    }

                    ImageButton checkIn = e.Row.FindControl("CheckInButton") as ImageButton;
                    if (checkIn != null)
                    {
                        // The script is always attached, but any single failed condition hides the
                        // button.
                        checkIn.OnClientClick = "return Obbevo.RS.checkIn(" + row.Id.ToString() + ");";
                        if (!row.CanCheckIn)
                        {
                            checkIn.Visible = false;
                        }
                        else if (!row.RoomRequiresCheckin)
                        {
                            checkIn.Visible = false;
                        }
                        else if (row.IsCheckedIn)
                        {
                            checkIn.Visible = false;
                        }
                        else if (row.StatusType != StatusType.BookedSpace)
                        {
                            checkIn.Visible = false;
                        }

                        // This time check runs separately from the chain above and can only hide
                        // the button. With EventGmtStart at 10:00 UTC and 15 allowed minutes, the
                        // button stays hidden up to and including 09:45 and can show only after
                        // that.
                        if (row.EventGmtStart.AddMinutes(-1 * row.CheckinAllowedXMinutesBeforeStart) >= DateTime.UtcNow)
                        {
                            checkIn.Visible = false;
                        }
                    }

                    ImageButton editBooking = e.Row.FindControl("EditBookingButton") as ImageButton;

                    if (editBooking!=null)
                    {
                        if (!row.AllowEdit)
                        {
                            editBooking.Visible= false;
                        }
                        else if (IsPam && !EmsParameters.PamAllowCriticalBookingChanges)
                        {
                            editBooking.Visible = false;
                        }
                        else
                        {
                            // The edit link carries the booking id, reservation id, process
                            // template id and rr=1.
                            _qs.Clear();
                            _qs[BookingQueryStringConstant] = row.Id.ToString();
                            _qs[ReservationQueryStringConstant] = row.ReservationId.ToString();
                            _qs[ProcessTemplateQueryStringConstant] = ProcesssTemplateId.ToString();
                            _qs["rr"] = "1";
                            if (row.RoomTypeId == 3)//it is Catering Item
                            {
                                if (IsPam || IsVideoConference)
                                {
                                    // Both AlternateText and ToolTip are set to the same text.
                                    editBooking.AlternateText =  editBooking.ToolTip = EditLocationAltText;

                                    // HTML encoding turns a double quote in the description into
                                    // &quot;, so the value cannot close the surrounding JavaScript
                                    // string literal.
                                    editBooking.OnClientClick = "return Obbevo.RS.eSoPVC(" + row.Id + ", \"" + HttpUtility.HtmlEncode(row.Room.OverrideDescription) + "\");";

                                }
                                else
                                {
                                    // A catering item outside PAM or video-conference mode opens
                                    // the encrypted-query editor.
                                    editBooking.OnClientClick = "return Obbevo.RS.eSoBooking(\"" + _qs.EncryptedString + "\");";
                                }
                            }
                            else
                            {
                                if (IsPam || IsVideoConference)
                                {
                                    // In PAM or video-conference mode, only catering items keep a
                                    // per-booking edit button, and all other rooms are edited
                                    // through the group button.
                                    editBooking.Visible = false;
                                }
                                else
                                {
                                    editBooking.OnClientClick = "return Obbevo.RS.eb(\"" + _qs.EncryptedString + "\");";
                                }
                            }
                        }
                        
                    }
                    
                    ImageButton editPamOrVC = e.Row.FindControl("EditBookingGroupButton") as ImageButton;
                    ImageButton changeHost = e.Row.FindControl("ChangeHostButton") as ImageButton;
                    ImageButton cancelPamInstance = e.Row.FindControl("CancelPamInstance") as ImageButton;
                                    
                    if(changeHost != null)
                    {
                        // Changing the host is offered only for video conferences whose GmtStart
                        // has not yet passed in UTC.
                        if (!IsVideoConference || row.GmtStart < DateTime.UtcNow)
                        {
                            changeHost.Visible = false;
                        }
                        else
                        {
                            changeHost.OnClientClick = "return Obbevo.RS.changeHost(" + row.Id.ToString() + ");";
                        }
                    }

                    if (cancelPamInstance != null)
                    {
                        // Cancelling an instance is offered only in PAM mode and only when the
                        // row's PamOrVCCanCacel is true. In every other case the button is hidden.
                        if (IsPam && row.PamOrVCCanCacel)
                        {
                            cancelPamInstance.OnClientClick = "return Obbevo.RS.cancelPamInstance(" + row.Id.ToString() + ");";
                        }
                        else{
                            cancelPamInstance.Visible = false;
                            }
                    }

                    if (editPamOrVC != null)
                        {
                            // In PAM mode without critical booking changes, the group edit button
                            // is hidden before any query string is built.
                            if (IsPam && !EmsParameters.PamAllowCriticalBookingChanges) {//PAM
                                editPamOrVC.Visible = false;
                                }
                            else
                            {
                                _qs.Clear();
                                // Unlike the single-booking edit, the group edit uses
                                // PamOrVCEditId rather than the row's Id.
                                _qs[BookingQueryStringConstant] = row.PamOrVCEditId.ToString();
                                _qs[ReservationQueryStringConstant] = row.ReservationId.ToString();
                                _qs[ProcessTemplateQueryStringConstant] = ProcesssTemplateId.ToString();
                                // The start time is written with the current culture's default
                                // DateTime format.
                                _qs[GmtStartQueryStringConstant] = row.EventGmtStart.ToString();
                                _qs["rr"] = "1";
                                if (IsPam)
                                {
                                    if ( EmsParameters.PamAllowCriticalBookingChanges)
                                    {
                                    editPamOrVC.OnClientClick = "return Obbevo.RS.ePam(\"" + _qs.EncryptedString + "\");";
                                 }
                                else
                                {
                                    editPamOrVC.Visible = false;
                                 }
                                }
                                  
                            else if(IsVideoConference)
                                {
                                    // A video conference can be group-edited only while its
                                    // GmtStart is still in the future.
                                    if(row.GmtStart > DateTime.UtcNow)
                                    {
                                        editPamOrVC.OnClientClick = "return Obbevo.RS.ePam(\"" + _qs.EncryptedString + "\");";
                                    }
                                    else
                                    {
                                        editPamOrVC.Visible = false;
                                    }
                                }
                                else
                                {
                                    // When the grid is neither PAM nor video conference, the group
                                    // button opens the same editor as a normal booking edit.
                                    editPamOrVC.OnClientClick = "return Obbevo.RS.eb(\"" + _qs.EncryptedString + "\");";
                                }
                        }
                        }


                    ImageButton endBooking = e.Row.FindControl("EndBookingNowButton") as ImageButton;
                    if (endBooking != null)
                    {
                        if (row.IsCheckedIn)
                        {
                            // A checked-in booking shows a checkout image. This is set before
                            // visibility is decided, so it also applies when the button ends up
                            // hidden.
                            endBooking.ImageUrl = "~/Images/btn-Checkout.png";
                        }

                        if (!row.AllowEndNow)
                        {
                            endBooking.Visible= false;
                        }
                        else
                        {
                            // Both bounds of the window are inclusive, and the booking must last
                            // more than one minute. A 09:00 to 09:01 booking has a length of
                            // exactly 1 minute, so its button is hidden even while it is running.
                            DateTime utcnow = DateTime.Now.ToUniversalTime();
                            TimeSpan diff = row.TimeEventEnd.Subtract(row.TimeEventStart);

                            if (utcnow >= row.GmtStart && utcnow <= row.GmtEnd && diff.TotalMinutes > 1)
                            {
                                endBooking.Visible = true;
                                endBooking.OnClientClick = "return Obbevo.RS.endNow(" + row.Id.ToString() + ");";
                            }
                            else
                            {
                                endBooking.Visible = false;
                            }
                        }

                        if (IsPam || IsVideoConference)
                        {
                            // This comes after the time checks and overrides them in PAM or
                            // video-conference mode.
                            endBooking.Visible = false;
                        }
                    }

                    ImageButton showDetailsImage = e.Row.FindControl("ShowDetailsImage") as ImageButton;
                    if (showDetailsImage != null)
                    {
                        if (row.HasServices)
                        {
                            // The script receives the clicked element and the booking id, and the
                            // button shows only for rows that have services.
                            showDetailsImage.OnClientClick = "return Obbevo.RS.showHideDetails(this, " + row.Id.ToString() + ");";
                        }
                        else
                        {
                            showDetailsImage.Visible = false;
                        }
                    }

                    ImageButton addServicesButton = e.Row.FindControl("AddServicesButton") as ImageButton;
                    // AddServicesButton is used without a null check, so every row template must
                    // contain it.
                    if (row.ShowAddServices)
                    {
                        addServicesButton.Visible = true;
                        // _qs is cleared here, so keys set by the edit branches above never
                        // travel with this link.
                        _qs.Clear();
                        _qs[BookingQueryStringConstant] = row.Id.ToString();
                        _qs[ReservationQueryStringConstant] = row.ReservationId.ToString();
                        _qs[ProcessTemplateQueryStringConstant] = ProcesssTemplateId.ToString();
                        // Navigates in the browser to AddServices.aspx with the encrypted query,
                        // and the final return false stops the image button from posting back.
                        addServicesButton.OnClientClick = "window.location.href = '" +
                                                          Obbevo.Web.Core.Utilities.BuildVirtualPath("AddServices.aspx?" + _qs.EncryptedString) +
                                                          "';return false;";
                    }
                    else
                    {
                        addServicesButton.Visible = false;
                    }

                    var buildingLink = e.Row.FindControl("HyperLink1") as HyperLink;
                    if (buildingLink != null)
                    {
                        // Users with the locationdetails role see the building as a link and
                        // everyone else sees it as plain text, so exactly one of the two is
                        // visible.
                        buildingLink.Visible = currentUser.IsInRole(VemsRoles.locationdetails);
                    }

                    var buildingName = e.Row.FindControl("LocationText") as Label;
                    if (buildingName != null)
                    {
                        buildingName.Visible = !currentUser.IsInRole(VemsRoles.locationdetails);
                    }

                    // Code to support editing setup and count
                    LinkButton editButton = e.Row.FindControl("editSetup") as LinkButton;
                    Label displayText = e.Row.FindControl("SetupDisplay") as Label;
                    if (editButton != null)
                    {
                        if (row.AllowEdit)
                        {
                            // When editing is allowed, the link replaces the plain setup label. If
                            // editSetup exists, the SetupDisplay label must exist too, because it
                            // is used without a null check.
                            editButton.OnClientClick = "return editSetupAndCount(" + row.Id.ToString(System.Globalization.CultureInfo.CurrentCulture) + ");";
                            displayText.Visible = false;
                        }
                        else
                        {
                            displayText.Visible = true;
                            editButton.Visible = false;
                        }
                    }

                    // the Host column is only shown for video conferences
                    if (!IsVideoConference)
                    {
                        // This runs once per data row and sets the same column each time. If the
                        // grid binds no data rows, this code never hides the Host column.
                        this.Columns[HostColumnIndex].Visible = false;
                    }

                    break;
            }
        }
        #endregion
      
    }

}
