using System.Threading;
using Obbevo.Security;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Settings the locate group page hands to its client script as JSON.
    /// </summary>
    public class LocateGroupModel
    {
        public string SearchString { get; set; }
        public string FloorMapHash { get; set; }
        public bool HasFloorMapLicense { get; set; }
        public bool HasHotelingLicense { get; set; }
        public bool ShowCheckinCol { get; set; }
        public bool ShowViewMapCol { get; set; }

        /// <summary>
        /// Check-in needs the hoteling licence and a user in the check-in role, so
        /// HasHotelingLicense must be set before this is read.
        /// </summary>
        public bool CanCheckIn
        {
            get
            {
                ObbevoPrincipal user = Thread.CurrentPrincipal as ObbevoPrincipal;
                return HasHotelingLicense && user != null && user.IsInRole(VemsRoles.allowcheckin);
            }
        }
    }
}
