/*
 * Keeps .axd, .aspx and .asmx requests out of MVC routing so their own handlers serve them. Then
 * it maps controller/action/id, with the action defaulting to About and id optional. The
 * controller segment has no default.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.Ignore("{*allaspx}", new {allaspx = @".*\.aspx(/.*)?"});
            routes.Ignore("{*allasmx}", new {allasmx = @".*\.asmx(/.*)?"});

            // MVC route
            routes.MapRoute(
                "Mvc",
                "{controller}/{action}/{id}",
                new {Action = "About", id = UrlParameter.Optional}
                );
        }
    }
}
