/*
 * Signs the user out. It clears the session, abandons it when configured to, resets the principal
 * to the unauthenticated identity, reconnects to the same database and marks the cookie signed
 * out. It then redirects to an override URL or to Default.aspx.
 */
using Obbevo.Ems.WebText;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using System;
using System.Configuration;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public partial class Logout : BasePage
{
	protected WebText HomeHelp;

	#region PageEvents
	protected void Page_Load(object sender, EventArgs e)
	{
		

		SetDefaultHelpLookupKey("VemsLogoutScreenMessage");
		// The active server and database are read before the session is cleared, so the connection
		// can be switched back to them afterwards.
		string[] dbInfo = Obbevo.Data.DatabaseFactory.GetActiveServerAndDBNames();
		bool.TryParse(ConfigurationManager.AppSettings["useHostNameForConnectionSwitching"], out var hostName);
		bool.TryParse(ConfigurationManager.AppSettings["AbandonSessionOnLogout"], out var abandonSessionOnLogout);
		// The session is abandoned and its cookie blanked only when host-name connection switching
		// is off and AbandonSessionOnLogout is true; unparsable settings count as false.
		if (!hostName && abandonSessionOnLogout)
		{
			Session.Abandon();
			Response.Cookies.Add(new System.Web.HttpCookie("ASP.NET_SessionId", ""));
		}
		Session.Clear();
		SetPrincipal(SecurityObject.UnauthenticatedIdentity);
		ChangeDatabase(string.Empty, dbInfo[0], dbInfo[1]);
		SetCookie("EMSCookie", "loggedIn", "0");
		// A configured logoutOverrideUrl takes priority over Default.aspx.
		if (ConfigurationManager.AppSettings["logoutOverrideUrl"] != null)
		{
			Response.Redirect(ConfigurationManager.AppSettings["logoutOverrideUrl"]);
		}
		else
		{
			Response.Redirect("Default.aspx");
		}
	}
	#endregion
}
