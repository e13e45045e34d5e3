public partial class Reservations_ReservationSummary
{
    protected global::Obbevo.Web.Controls.HelpButton VEMSReservationSummaryQMark;
    protected global::Obbevo.Web.Controls.HelpButton VEMSCategoryAvailabilityHelp;
}
