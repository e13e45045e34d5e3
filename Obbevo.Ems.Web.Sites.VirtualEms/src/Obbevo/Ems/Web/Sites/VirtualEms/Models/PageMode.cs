namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Enumerates the possible states a reservation request can be in when the user is using the RoomRequest page.
    /// </summary>
    public enum PageMode
    {
        InitialRequest = 0,
        ServiceOnlyRequest,
        AddBooking,
        EditBooking,
        AddPamLocation,
        EditPamLocation,
    }
}
