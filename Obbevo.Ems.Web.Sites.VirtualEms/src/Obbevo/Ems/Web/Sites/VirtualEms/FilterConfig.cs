/*
 * Registers HandleErrorAttribute globally, so every MVC action's unhandled exceptions get
 * error-view handling when custom errors are on.
 */
using System.Web;
using System.Web.Mvc;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
