/*
 * Base MVC controller for the site. Before any action runs, it gives the shared layout view model
 * a new, empty menu. It then stores that model in ViewData under "MainLayoutViewModel", so views
 * can read it by that key.
 */
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controllers
{
  public class BaseController : Controller
  {
    protected MainLayoutViewModel baseViewModel = new MainLayoutViewModel();

    public BaseController()
    {
    }

    protected override void OnActionExecuting(ActionExecutingContext filterContext)
    {
      this.baseViewModel.Menu = new List<MenuItem>();
      this.ViewData["MainLayoutViewModel"] = this.baseViewModel;
      base.OnActionExecuting(filterContext);
    }
  }
}
