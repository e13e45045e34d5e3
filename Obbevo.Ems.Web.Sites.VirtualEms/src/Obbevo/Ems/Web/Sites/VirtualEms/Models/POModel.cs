/*
 * Holds a PO number with its description, notes and an active flag.
 */
using System.Web;


using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Obbevo.Ems.Reservations;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class POModel
    {
        public string PONumber { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public bool Active { get; set; }
    }
}
