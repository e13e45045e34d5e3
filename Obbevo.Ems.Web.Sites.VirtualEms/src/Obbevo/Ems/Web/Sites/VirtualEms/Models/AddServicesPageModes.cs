/*
 * Numbers the add-services page's three steps from 0 to 2.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public enum AddServicesPageModes
    {
        ServiceSelection = 0,
        BookingSelection = 1,
        AddResults = 2
    }
}
