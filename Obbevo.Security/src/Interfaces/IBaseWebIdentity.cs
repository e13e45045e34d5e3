/*
 * Lists the web-identity members BaseWebIdentity implements, including the CookieData it copies
 * its ids and directory flags into.
 */
namespace Obbevo.Security.Interfaces
{
    public interface IBaseWebIdentity
    {
        CookieData DataForCookie { get; set; }

        string ExternalReference { get; set; }

        bool IsLdapOnly { get; set; }

        string RedirectToDuringSecurityCheck { get; set; }

        int UserId { get; set; }

        int UserTemplateId { get; set; }

        int WebTemplateId { get; set; }
    }
}
