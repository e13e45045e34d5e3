namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Enumerates the possible ways an event can be reserved. 
    /// </summary>
    public enum EventReserveType
    {
        None = -1,
        Reserve = 0,
        Request = 1,
        Conflict = 2,
        Cancel = 3

    }
}
