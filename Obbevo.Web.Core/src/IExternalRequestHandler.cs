namespace Obbevo.Web.Core
{
	/// <summary>
	/// Marks a page that answers requests from outside the portal; the site's base page skips the
	/// CSRF token for such pages.
	/// </summary>
	public interface IExternalRequestHandler
	{
	}
}
