// The sign-in entry points behind the licence check (a licensed copy on port 8233 with the integrated authentication
// feature): TwoFactor.aspx shows a signed-in user's key and otpauth:// enrolment URL (a user without a key gets the
// page's message), also when MobileLink.aspx (twofa=1) leads there; PortalAuth.aspx signs in the user named by a SAML
// response signed with a key pair and self-signed certificate the test makes (openssl), the copy's web.config naming
// that certificate, the issuer and the subject field, and routes by EmsRoutingCookie; a response whose name was
// changed after signing, an expired one and one from another issuer are refused with SamlValidationFailure, and so
// is a signed one once web.config names no certificate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Obbevo.Data;
using Obbevo.Security;
using Obbevo.Tests.SiteHost;
using Xunit;

namespace Obbevo.Tests
{
    public class SignInEntrySite : IDisposable
    {
        public const int Id = 823300;
        public const string Issuer = "https://idp.signin-entry.example";
        public readonly TestSite Site;
        public readonly X509Certificate2 Certificate;

        public SignInEntrySite()
        {
            Cleanup();
            // Fay has a two-factor key waiting for enrolment and may check in groups; Gus has no key.
            SignInEntryTests.Execute("INSERT INTO sSecurityTemplate (TemplateID, Description) VALUES (@Id, 'Entry Test');"
                + "INSERT INTO sSecurityTemplateRole (TemplateID, RoleName) VALUES (@Id, 'login'), (@Id, 'allowcheckin');"
                + "INSERT INTO sWebUser (WebUserID, UserName, EmailAddress, Password, SecurityStatus, Validated, TemplateID, TimeZoneID, TwoFactorKey, TwoFactorState) VALUES "
                + "(@Id + 10, 'Fay Entry', @Fay, @Password, 0, 1, @Id, 1, 'JBSWY3DPEHPK3PXP', 0), (@Id + 11, 'Gus Entry', @Gus, @Password, 0, 1, @Id, 1, NULL, NULL)");
            Site = new TestSite(8233, true, "VirtualEMS,IntegratedAuthentication");
            string folder = Path.GetDirectoryName(Site.SiteFolder);
            Openssl("req -x509 -newkey rsa:2048 -nodes -keyout idp.key -out idp.crt -subj /CN=signin-entry-idp -days 2", folder);
            Openssl("pkcs12 -export -inkey idp.key -in idp.crt -out idp.pfx -passout pass:idp -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", folder);
            Certificate = new X509Certificate2(Path.Combine(folder, "idp.pfx"), "idp", X509KeyStorageFlags.Exportable);
            string webConfig = Path.Combine(Site.SiteFolder, "web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<add key=\"useSaml\" value=\"false\" />",
                "<add key=\"useSaml\" value=\"true\" /><add key=\"samlCert\" value=\"" + Convert.ToBase64String(Certificate.RawData) + "\" />"
                + "<add key=\"samlIssuer\" value=\"" + Issuer + "\" /><add key=\"samlSubjectUserIdField\" value=\"NameID\" />"));
            // restarts the copy with the SAML settings
            Site.LicenseFeatures("VirtualEMS,IntegratedAuthentication");
        }

        public void Dispose()
        {
            Site.Dispose();
            Cleanup();
        }

        private static void Cleanup()
        {
            SignInEntryTests.Execute("DELETE FROM sWebUser WHERE WebUserID IN (@Id + 10, @Id + 11) OR EmailAddress IN (@Fay, @Gus);"
                + "DELETE FROM sSecurityTemplateRole WHERE TemplateID = @Id; DELETE FROM sSecurityTemplate WHERE TemplateID = @Id");
        }

        private static void Openssl(string arguments, string folder)
        {
            using (Process process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error);
            }
        }
    }

    public class SignInEntryTests : IClassFixture<SignInEntrySite>
    {
        private const int Id = SignInEntrySite.Id;
        private const string Issuer = SignInEntrySite.Issuer;
        private const string Fay = "entry.fay@example.org", Gus = "entry.gus@example.org";
        private readonly SignInEntrySite _entry;
        private readonly TestSite _site;

        public SignInEntryTests(SignInEntrySite site)
        {
            _entry = site;
            _site = site.Site;
        }

        [Fact]
        public void TwoFactorShowsTheUsersEnrolmentUrlAlsoFromTheMobileLink()
        {
            const string url = "otpauth://totp/EMS.127.0.0.1:" + Fay + "?secret=JBSWY3DPEHPK3PXP&amp;issuer=EMS.127.0.0.1";
            var cookies = new CookieContainer();
            _site.SignIn(Fay, cookies);
            Uri final;
            Assert.Contains(url, _site.Get("TwoFactor.aspx", out final, cookies));
            string page = _site.Get("MobileLink.aspx?twofa=1", out final, cookies);
            Assert.Equal("/TwoFactor.aspx", final.AbsolutePath);
            Assert.Contains(url, page);

            cookies = new CookieContainer();
            _site.SignIn(Gus, cookies);
            page = _site.Get("TwoFactor.aspx", out final, cookies);
            Assert.Contains("Two Factor No Key", page);
            Assert.DoesNotContain("otpauth://", page);
        }

        [Fact]
        public void ASignedSamlResponseSignsTheUserInAndAChangedExpiredOrForeignOneIsRefused()
        {
            var cookies = new CookieContainer();
            Uri final;
            string page = Post(Response(Fay, 5, Issuer, null), cookies, out final);
            Assert.Equal("/PortalAuth.aspx", final.AbsolutePath);
            Assert.Contains("vems.isAuthd = true;", page);

            foreach (string refused in new[] { Response(Fay, 5, Issuer, Gus), Response(Fay, -1, Issuer, null), Response(Fay, 5, "https://other.example", null) })
            {
                page = Post(refused, new CookieContainer(), out final);
                Assert.Equal("/Error.aspx", final.AbsolutePath);
                Assert.Contains("We are sorry. We could not determine your identity.", page);
            }

            // A group check-in link remembered in EmsRoutingCookie (with the database) before the identity provider's round trip.
            cookies = new CookieContainer();
            string[] names = DatabaseFactory.GetActiveServerAndDBNames();
            cookies.Add(new Cookie("EmsRoutingCookie", "dbs=" + PasswordHelper.TripleDESEncrypt(names[0]) + "&dbn=" + PasswordHelper.TripleDESEncrypt(names[1])
                + "&action=GroupCheckIn", "/", "127.0.0.1"));
            Post(Response(Fay, 5, Issuer, null), cookies, out final);
            Assert.Equal("/GroupCheckin.aspx", final.AbsolutePath);

            // Without a certificate in web.config no signer is trusted, the test's own included.
            string webConfig = Path.Combine(_site.SiteFolder, "web.config");
            File.WriteAllText(webConfig, File.ReadAllText(webConfig).Replace("<add key=\"samlCert\" value=\"" + Convert.ToBase64String(_entry.Certificate.RawData) + "\" />", ""));
            _site.LicenseFeatures("VirtualEMS,IntegratedAuthentication");
            page = Post(Response(Fay, 5, Issuer, null), new CookieContainer(), out final);
            Assert.Equal("/Error.aspx", final.AbsolutePath);
            Assert.DoesNotContain("vems.isAuthd = true;", page);
        }

        /// <summary>
        /// Posts the response to PortalAuth.aspx as the identity provider's page has the browser do.
        /// </summary>
        private string Post(string response, CookieContainer cookies, out Uri final)
        {
            return _site.Post("PortalAuth.aspx", new Dictionary<string, string> { { "SamlResponse", response } }, cookies, out final);
        }

        /// <summary>
        /// A SAML response (base64) whose assertion, naming the user and valid from five minutes ago for the given minutes,
        /// the test's identity provider signs (exclusive canonicalization, the certificate in KeyInfo); a name given in
        /// changedTo then replaces the user's after signing.
        /// </summary>
        private string Response(string email, int minutes, string issuer, string changedTo)
        {
            DateTime now = DateTime.UtcNow;
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_r\" Version=\"2.0\">"
                + "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a\" Version=\"2.0\"><saml:Issuer>" + issuer + "</saml:Issuer>"
                + "<saml:Subject><saml:NameID>" + email + "</saml:NameID></saml:Subject><saml:Conditions NotBefore=\"" + now.AddMinutes(-5).ToString("s")
                + "Z\" NotOnOrAfter=\"" + now.AddMinutes(minutes).ToString("s") + "Z\" /></saml:Assertion></samlp:Response>");
            var assertion = (XmlElement)doc.DocumentElement.FirstChild;
            var signed = new SignedXml(assertion) { SigningKey = _entry.Certificate.GetRSAPrivateKey() };
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            var reference = new Reference("#_a");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(_entry.Certificate));
            signed.ComputeSignature();
            assertion.AppendChild(doc.ImportNode(signed.GetXml(), true));
            string xml = changedTo == null ? doc.OuterXml : doc.OuterXml.Replace(email, changedTo);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
        }

        internal static void Execute(string sql)
        {
            TestData.Execute(sql, "Id", Id, "Fay", Fay, "Gus", Gus, "Password", TestData.Password);
        }
    }
}
