public partial class ReservationDetails
{
    protected global::System.Web.UI.WebControls.Image addResIcs;
    protected global::System.Web.UI.WebControls.LinkButton DownloadIcs;
    protected global::System.Web.UI.HtmlControls.HtmlGenericControl AddThisHolder;
    protected global::System.Web.UI.WebControls.HyperLink AddThisLink;
    protected global::Controls_ReservationDetails CoreBookingDetails;
    protected global::System.Web.UI.WebControls.Repeater bookingNotes;
    protected global::System.Web.UI.WebControls.Literal Literal1;
    protected global::System.Web.UI.WebControls.Literal Literal2;
    protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.BrowseEventsGrid SelectedDatesGrid;
    protected global::Obbevo.Ems.Web.Sites.VirtualEms.Controls.BrowseEventsGrid AllBookingsGrid;
}
