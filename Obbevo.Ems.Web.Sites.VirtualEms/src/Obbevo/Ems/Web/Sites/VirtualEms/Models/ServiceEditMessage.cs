/*
 * Shape of a service edit entry: id, description, booking id and message strings.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    using System.Collections.Generic;
    using System.Web;

    public interface ServiceEditMessage
    {
        int Id { get; set; }
        string Description { get; set; }
        int BookingId { get; set; }
        List<string> Messages { get; set; }
    }
}
