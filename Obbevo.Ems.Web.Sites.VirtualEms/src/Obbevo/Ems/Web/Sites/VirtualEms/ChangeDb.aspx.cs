/*
 * Switches the database through ChangeDatabase, then redirects to the toPage address if it
 * resolves to this request's host, or to Default.aspx otherwise.
 */
using System;
using System.Web;
using System.Web.UI;
using AutoMapper;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class ChangeDb : BasePage, IExternalRequestHandler
  {
    #region Control Events and Overrides

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      ChangeDatabase();
      string toPageUrl = Request["toPage"];
      if (String.IsNullOrEmpty(toPageUrl) || !IsSameHostUrl(toPageUrl))
      {
        Utilities.RedirectUser("Default.aspx");
        return;
      }
      // Absolute addresses go straight to Response.Redirect; relative ones go through
      // Utilities.RedirectUser.
      if (toPageUrl.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
      {
        Response.Redirect(toPageUrl);
      }
      else
      {
        Utilities.RedirectUser(toPageUrl);
      }
    }
    #endregion Page Level Events

    private bool IsSameHostUrl(string url)
    {
      Uri target;
      // A relative path resolves against the current URL and keeps its host, so "/x.aspx" passes,
      // while an absolute URL naming another host fails the test.
      return Uri.TryCreate(Request.Url, url, out target)
        && String.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
    }

    #endregion Control Events and Overrides
  }
}
