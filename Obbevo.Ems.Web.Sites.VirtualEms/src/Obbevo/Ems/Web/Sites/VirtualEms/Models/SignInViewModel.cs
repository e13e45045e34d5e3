/*
 * Carries the sign-in page's settings: which buttons show and their texts, whether unauthenticated
 * requests are allowed, and a default tab for authenticated and for unauthenticated users.
 */
#region

using Obbevo.Core;
using Obbevo.Ems.Web.Sites.VirtualEms.Helpers;
using Obbevo.Web.Core;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class SignInViewModel
    {
        public bool ShowCreateAccountButton { get; set; }
        public bool AllowSignIn { get; set; }
        public string AccountButtonText { get; set; }
        public string RequestRoomText { get; set; }
        public bool AllowUnauthenticatedRequest { get; set; }
        public HomePageTypes DefaultTab { get; set; }
        public HomePageTypes DefaultTabUnauthenticated { get; set; }
    }
}
