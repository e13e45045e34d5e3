/*
 * Gives controllers a RazorView helper that always renders the shared view named "RazorView" and
 * passes the requested view name through ViewBag._ViewName. The three shorter overloads all call
 * the four-argument one, filling the missing arguments with null.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Helpers
{
    using System.Web.Mvc;
    using System;

    public static class ControllerExtensions
    {
        public static ViewResult RazorView(this Controller controller)
        {
            return RazorView(controller, null, null);
        }

        public static ViewResult RazorView(this Controller controller, object model)
        {
            return RazorView(controller, null, model);
        }

        public static ViewResult RazorView(this Controller controller, string viewName)
        {
            return RazorView(controller, viewName, null);
        }

        public static ViewResult RazorView(this Controller controller, string viewName, object model)
        {
            // A null model leaves any model already in ViewData untouched.
            if (model != null)
                controller.ViewData.Model = model;

            dynamic viewBag = controller.ViewBag;
            viewBag._ViewName = GetViewName(controller, viewName);

            return new ViewResult
            {
                ViewName = "RazorView",
                ViewData = controller.ViewData,
                TempData = controller.TempData
            };
        }

        private static string GetViewName(Controller controller, string viewName)
        {
            // A null or empty name falls back to the route's action value, and GetRequiredString
            // throws if the route has no action.
            if (String.IsNullOrEmpty(viewName))
                return controller.RouteData.GetRequiredString("action");
            else
                return viewName;
        }
    }
}
