using System;
using Newtonsoft.Json;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// A holiday or special date; BuildingId 0 means it applies to every building. The JSON names
    /// are camelCase to match the client script.
    /// </summary>
    public class HolidayModel
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("buildingId")]
        public int BuildingId { get; set; }
    }
}
