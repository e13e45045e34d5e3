/*
 * Floor map data for a room request: a list of floor diagrams, each with a description, map id,
 * location and rooms. Each constructor creates its list empty.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
  using System.Collections.Generic;
  using System.Web;

  public class RoomRequestFloorMapModel
  {
    public RoomRequestFloorMapModel()
    {
      Diagrams = new List<FloorDiagramModel>();
    }

    public List<FloorDiagramModel> Diagrams { get; set; }
  }

  public class FloorDiagramModel
  {
    public FloorDiagramModel()
    {
      Rooms = new List<RoomModel>();
    }

    public string FloorDescription { get; set; }

    public int FloorMapId { get; set; }

    public string Location { get; set; }

    public List<RoomModel> Rooms { get; set; }
  }
}
