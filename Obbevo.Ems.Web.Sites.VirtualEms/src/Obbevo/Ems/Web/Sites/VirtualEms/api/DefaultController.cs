/*
 * Empty ASP.NET Web API controller that declares no actions.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.api {
  using System.Net.Http;
  using System.Web.Http;

  public class DefaultController : ApiController {
  }
}
