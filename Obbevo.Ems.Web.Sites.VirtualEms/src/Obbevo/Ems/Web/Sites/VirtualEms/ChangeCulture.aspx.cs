/*
 * Sets the session's UI culture from the culture request value, or clears it when none is given.
 * It then discards cached state so texts, parameters and unauthenticated security are rebuilt, and
 * sends the user to Default.aspx.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using AutoMapper;
using Obbevo.Security;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Resources;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
  public class ChangeCulture : Page, IExternalRequestHandler
  {
    #region Event Handlers

    #region Page Level Events

    protected void Page_Load(object sender, EventArgs e)
    {
      string culture = Request["culture"];
      if (String.IsNullOrEmpty(culture))
      {
        Session["CurrentCulture"] = null;
      }
      else
      {
        Session["CurrentCulture"] = culture;
      }
      // This removes every entry in the application-wide cache, which affects all users, not just
      // this session.
      foreach (DictionaryEntry item in HttpContext.Current.Cache)
      {
        HttpContext.Current.Cache.Remove(item.Key.ToString());
      }
      VirtualSecurity.SetForUnauthenticated(null);
      EmsParameters.Refresh();
      WebTextCollection.ClearList();

      Utilities.RedirectUser("Default.aspx");
    }
    #endregion Page Level Events

    #endregion Event Handlers
  }
}
