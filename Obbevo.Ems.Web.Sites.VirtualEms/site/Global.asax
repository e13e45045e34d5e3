<%@ Application Language="C#" Inherits="Obbevo.Web.Core.Global" %>
<%@ Import Namespace="System.Web.Http" %>
<%@ Import Namespace="System.Web.Mvc" %>
<%@ Import Namespace="System.Web.Optimization" %>
<%@ Import Namespace="System.Web.Routing" %>
<%@ Import Namespace="Obbevo.Ems.Web.Sites.VirtualEms" %>
<script runat="server">
    // The Web API route goes first: the MVC route would otherwise take api/{controller}.
    void Application_Start()
    {
        RouteTable.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = System.Web.Http.RouteParameter.Optional });
        RouteConfig.RegisterRoutes(RouteTable.Routes);
        FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
        BundleConfig.RegisterBundles(BundleTable.Bundles);
    }
</script>
