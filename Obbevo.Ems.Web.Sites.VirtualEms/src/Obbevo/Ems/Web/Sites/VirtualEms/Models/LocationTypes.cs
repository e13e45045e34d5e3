namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Enumerates the possible types of locations (read: tabs) on the Availability Filter Panel.
    /// </summary>
    public enum LocationTypes
    {
        favorites,
        buildings,
        areas,
        views
    }
}
