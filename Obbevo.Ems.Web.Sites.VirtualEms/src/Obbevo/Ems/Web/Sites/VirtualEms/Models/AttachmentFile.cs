/*
 * Holds one attachment's name, Id, description and link, plus a flag for whether deleting it from
 * the web is allowed.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class AttachmentFile
    {
        public string name { get; set; }

        public int Id { get; set; }

        public string Description { get; set; }

        public bool AllowWebDelete { get; set; }

        public string Link { get; set; }
    }
}
