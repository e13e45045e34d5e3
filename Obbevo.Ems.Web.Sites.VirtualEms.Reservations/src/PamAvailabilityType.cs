/*
 * Availability states, numbered from Free at zero to Unavailable at four.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    public enum PamAvailabilityType
    {
        Free = 0,
        Tentative,
        Busy,
        OutOfOffice,
        Unavailable
    }
}
