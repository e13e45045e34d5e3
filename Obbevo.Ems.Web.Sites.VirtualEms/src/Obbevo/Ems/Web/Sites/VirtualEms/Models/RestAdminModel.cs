/*
 * Holds mobile and REST sign-in settings for an admin view and converts between an authentication
 * method key and its JSON config. LoadParameters reads the method and NTLM domain options from the
 * stored mobile app config JSON. It copies the remaining header, SAML and OpenID settings from
 * EmsParameters. GetJSONFromUI writes JSON in the same ui and ntlmConfig shape that LoadParameters
 * reads. Its NTLM branch depends on NTLMRequireDomain and NTLMDomainValue, so those must be set,
 * for example by LoadParameters, before calling it.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
  using System;
  using System.Collections.Generic;
  using System.Web;
  using Newtonsoft.Json;

  public class RestAdminModel
  {

    public string MobileAuthMethod { get; set; }

    public string MobileAuthHeaderVariable { get; set; }

    public string MobileSAMLRequestURL { get; set; }

    public string OpenIDUserInfoEndpoint { get; set; }

    public int OpenIDUserInfoRequestMethod { get; set; }

    public bool MobileAuthIsPersistent { get; set; }

    public int MobileAuthPersistMinutes { get; set; }

    public bool MobileRequireTwoFactor { get; set; }

    public bool NTLMRequireDomain { get; set; }

    public string NTLMDomainValue { get; set; }

    public string SAMLHttpFormPostAttribute { get; set; }

    public string SAMLIdentityAttributeName { get; set; }

    public int SAMLIdentityField { get; set; }

    public string SAMLIdpCertPublicPath { get; set; }

    public string SAMLIdpIssuer { get; set; }

    public string SAMLIdpRedirectURL { get; set; }

    public string SAMLSPCallbackURL { get; set; }

    public string SAMLSPCertPrivatePath { get; set; }

    public string SAMLSPCertPublicPath { get; set; }

    public string SAMLSPIssuer { get; set; }

    public void LoadParameters()
    {
      // The config is parsed without a schema, and ui becomes MobileAuthMethod. The NTLM fields
      // are read only when an ntlmConfig object is present; otherwise they keep their defaults of
      // false and null.
      dynamic JSON = Newtonsoft.Json.JsonConvert.DeserializeObject(Configuration.EmsParameters.MobileEverydayAppConfigJson);

      this.MobileAuthMethod = JSON.ui;
      if (JSON.ntlmConfig != null)
      {
        this.NTLMRequireDomain = JSON.ntlmConfig.UseNTLMDomain;
        this.NTLMDomainValue = JSON.ntlmConfig.DefaultNTLMDomain;
      }
      this.MobileAuthHeaderVariable = Configuration.EmsParameters.MobileAuthHeaderVariable;
      this.MobileAuthIsPersistent = Configuration.EmsParameters.MobileAuthIsPersistent;
      this.MobileAuthPersistMinutes = Configuration.EmsParameters.MobileAuthPersistMinutes;
      this.MobileSAMLRequestURL = Configuration.EmsParameters.MobileSAMLRequestURL;
      this.MobileRequireTwoFactor = Configuration.EmsParameters.MobileRequiresTwoFactor;
      this.OpenIDUserInfoEndpoint = Configuration.EmsParameters.OpenIDUserInfoEndpoint;
      this.OpenIDUserInfoRequestMethod = Configuration.EmsParameters.OpenIDUserInfoRequestMethod;
      this.SAMLHttpFormPostAttribute = Configuration.EmsParameters.SAMLHttpFormPostAttribute;
      this.SAMLIdentityAttributeName = Configuration.EmsParameters.SAMLIdentityAttributeName;
      this.SAMLIdentityField = Configuration.EmsParameters.SAMLIdentityField;
      this.SAMLIdpCertPublicPath = Configuration.EmsParameters.SAMLIdpCertPublicPath;
      this.SAMLIdpIssuer = Configuration.EmsParameters.SAMLIdpIssuer;
      this.SAMLIdpRedirectURL = Configuration.EmsParameters.SAMLIdpRedirectURL;
      this.SAMLSPCallbackURL = Configuration.EmsParameters.SAMLSPCallbackURL;
      this.SAMLSPCertPrivatePath = Configuration.EmsParameters.SAMLSPCertPrivatePath;
      this.SAMLSPCertPublicPath = Configuration.EmsParameters.SAMLSPCertPublicPath;
      this.SAMLSPIssuer = Configuration.EmsParameters.SAMLSPIssuer;
    }

    /// <summary>
    /// Fixed JSON per method, built once per instance. ui and mode match for every entry except
    /// webuser, whose mode is webuser-login.
    /// </summary>
    private Dictionary<string, string> jsonLookup = new Dictionary<string, string>() {
        {"webuser", JsonConvert.SerializeObject(new { ui = "webuser", mode = "webuser-login" }) },
        {"ldap", JsonConvert.SerializeObject(new { ui = "ldap", mode = "ldap" }) },
        {"ntlm", JsonConvert.SerializeObject(new { ui = "ntlm", mode = "ntlm" }) },
        {"saml", JsonConvert.SerializeObject(new { ui = "saml", mode = "saml" }) },
        {"openId", JsonConvert.SerializeObject(new { ui = "openId", mode = "openId" }) },
        {"header", JsonConvert.SerializeObject(new { ui = "header", mode = "header" }) }
        
      };

    /// <summary>
    /// Returns the JSON for an auth method key, matched case-sensitively, or null for an unknown
    /// key, and a null key throws from ContainsKey. Example: "ntlm" with NTLMRequireDomain true and
    /// domain CORP gives ui and mode ntlm plus ntlmConfig {UseNTLMDomain true, DefaultNTLMDomain
    /// CORP}. With the flag false, the fixed ntlm entry is returned instead.
    /// </summary>
    public string GetJSONFromUI(String ui)
    {
      if(ui == "ntlm" && NTLMRequireDomain)
      {
        return JsonConvert.SerializeObject(new { ui = "ntlm", mode = "ntlm", ntlmConfig = new { UseNTLMDomain = NTLMRequireDomain, DefaultNTLMDomain = NTLMDomainValue } });
      }
      if (jsonLookup.ContainsKey(ui))
        return jsonLookup[ui];
      else
        return null;
    }
  }
}
