// A site's query string, encrypted with the key of a test site copy's web.config. The key is set only when
// encrypting, so EncryptedString skips its HttpUtility.UrlEncode (and nothing reads WebConfigurationManager):
// under Mono either puts the web configuration in place of this process's, hiding its connection string.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Obbevo.Web.Core;

namespace Obbevo.Tests.SiteHost
{
    public class SiteQueryString : SecureQueryString
    {
        private readonly string _siteKey;

        public SiteQueryString(TestSite site, bool useDes = false) : base(useDes)
        {
            _siteKey = Regex.Match(File.ReadAllText(Path.Combine(site.SiteFolder, "web.config")), "key=\"QueryStringKey\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        protected override string getValidationKey()
        {
            return null;
        }

        protected override string encryptQueryString(string queryString)
        {
            _validationKey = _siteKey;
            return "data=" + Uri.EscapeDataString(base.encryptQueryString(queryString));
        }
    }
}
