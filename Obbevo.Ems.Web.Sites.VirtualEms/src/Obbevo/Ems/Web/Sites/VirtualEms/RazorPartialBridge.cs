using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Renders an MVC partial view from inside a Web Forms request by building a throwaway
    /// controller context.
    /// </summary>
    public class RazorPartialBridge
    {
        public class WebFormShimController : Controller { }

        public static void RenderPartial(string partialName, object model)
        {
            // get a wrapper for the legacy WebForm context
            var httpCtx = new HttpContextWrapper(HttpContext.Current);

            // create a mock route that points to the empty controller
            var rt = new RouteData();
            // A controller value is required for view lookup. The empty shim controller means only
            // shared view locations can match.
            rt.Values.Add("controller", "WebFormShimController");

            // create a controller context for the route and http context
            var ctlCtx = new ControllerContext(new RequestContext(httpCtx, rt), new WebFormShimController());

            // find the partial view using the viewengine
            var view = ViewEngines.Engines.FindPartialView(ctlCtx, partialName).View;

            // create a view context and assign the model
            var vwCtx = new ViewContext(ctlCtx, view, new ViewDataDictionary { Model = model }, new TempDataDictionary(), httpCtx.Response.Output);

            // render the partial view
            view.Render(vwCtx, System.Web.HttpContext.Current.Response.Output);
        }
    }
}
