namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    using System.Web.Services;
    using Newtonsoft.Json;
    using Obbevo.Ems.Configuration;
    using Obbevo.Ems.Web.Sites.VirtualEms.Models;
    using Obbevo.Security;
    using Resources;

    /// <summary>
    /// The REST and mobile settings page's (Admin/RestAdmin.aspx) web method: saving the settings it shows. Open, as the
    /// page, to an administrator while the licence has the authentication feature. The answer is JSON: a Message to show.
    /// </summary>
    public partial class ServerApi
    {
        [WebMethod(EnableSession = true)]
        public string SaveRestAdmin(string settings)
        {
            if (!Obbevo.Core.Utilities.GetBool(Application["hasAuthentication"])
                || !new ObbevoPrincipal(BasePage.GetIdentityForStaticContext()).IsInRole(VemsRoles.admin))
                return JsonConvert.SerializeObject(new { Message = Errors.NoPageAccess });

            var model = JsonConvert.DeserializeObject<RestAdminModel>(settings);
            EmsConfigurationDb.SaveRestAdminParameters(model.GetJSONFromUI(model.MobileAuthMethod), model.OpenIDUserInfoEndpoint,
                model.OpenIDUserInfoRequestMethod, model.MobileAuthHeaderVariable, model.MobileAuthIsPersistent, model.MobileAuthPersistMinutes,
                model.MobileRequireTwoFactor, model.SAMLHttpFormPostAttribute, model.SAMLIdentityAttributeName, model.SAMLIdentityField,
                model.SAMLIdpIssuer, model.SAMLSPIssuer, model.SAMLIdpRedirectURL, model.SAMLSPCallbackURL, model.SAMLIdpCertPublicPath,
                model.SAMLSPCertPrivatePath, model.SAMLSPCertPublicPath);
            EmsParameters.Refresh();
            return JsonConvert.SerializeObject(new { Message = ScreenText.Saved });
        }
    }
}
