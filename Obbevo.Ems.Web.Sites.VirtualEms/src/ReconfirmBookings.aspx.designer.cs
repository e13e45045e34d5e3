public partial class ReconfirmBookings
{
    protected global::Obbevo.Web.Controls.HelpButton VEMSReconfirmBookingsHelp;
}
