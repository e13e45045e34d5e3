namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using Obbevo.Web.Core;

    /// <summary>
    /// A page shown in a popup window; it gives the typed master page and never gets a CSRF token
    /// or the menu.
    /// </summary>
    public interface IPopupWindow
    {
        BaseMasterPage Master { get; }
    }

    /// <summary>
    /// Marks a page whose calendars need the holiday script the base page writes.
    /// </summary>
    public interface IRegisterHolidays
    {
    }

    /// <summary>
    /// Marks a page of the mobile site, which the base page does not send to the full site.
    /// </summary>
    public interface IMobilePage
    {
    }
}
