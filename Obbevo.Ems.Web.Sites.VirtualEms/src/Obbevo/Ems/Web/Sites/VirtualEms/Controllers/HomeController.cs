/*
 * MVC controller whose Index, About and Contact actions each return their default view. They
 * inherit the layout model setup from BaseController.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Controllers
{
  public class HomeController : BaseController
  {
    public ActionResult Index()
    {
        return View();
    }

    public ActionResult About()
    {
        return View();
    }

    public ActionResult Contact()
    {
        return View();
    }
  }
}
