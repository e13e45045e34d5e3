/*
 * Describes one time zone: its id, name, abbreviation, a default zone id and its bias in minutes.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class TimeZoneModel
    {
        public int TimeZoneID { get; set; }
        public string TimeZone { get; set; }
        public int DefaultTimeZoneId { get; set; }
        public string TimeZoneAbbreviation { get; set; }
        public int MinuteBias { get; set; }
    }
}
