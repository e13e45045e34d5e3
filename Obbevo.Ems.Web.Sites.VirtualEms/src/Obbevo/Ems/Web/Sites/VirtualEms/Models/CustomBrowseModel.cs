namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
  public class CustomBrowseModel
  {
    public int BuildingId = -1;

    public int GroupTypeId = -1;

    public int GroupId = -1;    // Determines what groups to browse

    public int EventTypeId = -1;// Determines what types of events to browse

    public int RoomId = -1;     // Determines what room(s) to browse

    public int StatusId = -1;   // Determines what status(es) to browse

    public int ZeroDisplayOnWeb = 1;

    public int Rollup = 0;

    public string HeaderUrl = string.Empty;

    public string Title = string.Empty;

    public bool DropEventsInPast = false;

    public int Format = 1;

    public int PageSize = 500;
  }
}
