namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// A room as the room lists show it: id, code and description, and the building it stands in.
    /// </summary>
    public class RoomModel : FacilityBaseModel
    {
        public int BuildingId { get; set; }
    }
}
