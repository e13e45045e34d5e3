/*
 * Names one room and the resource ids to exclude for it; the id list starts empty rather than
 * null.
 */
#region

using System.Collections.Generic;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class RoomResourceExclusion
    {
        public RoomResourceExclusion()
        {
            ResourceIds = new List<int>();
        }

        public int RoomId { get; set; }
        /// <summary>
        /// List of resources to exclude
        /// </summary>
        public List<int> ResourceIds { get; set; }
    }
}
