/*
 * Describes a facility by id, code and description. The derived model adds a time zone id and an
 * option group name and type.
 */
using System.Web;


using Obbevo.Ems.Facilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class FacilityBaseModel
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
    public class FacilityModel : FacilityBaseModel
    {
        public int TimeZoneId { get; set; }
        public string OptGroup { get; set; }
        public int OptType { get; set; }
    }
}
