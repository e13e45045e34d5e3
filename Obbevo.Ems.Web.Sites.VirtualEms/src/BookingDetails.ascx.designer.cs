public partial class Controls_BookingDetails
{
    protected global::System.Web.UI.WebControls.DetailsView Details;
}
