/*
 * Signs a user in from a posted SAML 2.0 response and then routes them onward. When useSaml is
 * set, Page_Load decodes the form field and requires exactly one XML signature that is valid and
 * checks against the configured certificate. It also checks the Conditions time window and, when
 * configured, the Issuer, then reads the login from the subject field named in config and passes
 * it to ProcessLogin. Any failure is logged together with the posted text, and the user is sent to
 * an error page. After a successful login, a routing cookie can forward the user to group
 * check-in, a reservation summary, or a cancel or reconfirm page, with ids passed in an encrypted
 * query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Obbevo.ExceptionHandling;
using Obbevo.Web.Core;

using Obbevo.Core;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.ExceptionHandling;
using Obbevo.Security;

using System.Xml;
using System.Configuration;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;
using System.Collections.Specialized;
using System.Globalization;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;
using Utilities = Obbevo.Web.Core.Utilities;

public partial class PortalAuth : BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        Boolean useSaml;
        // TryParse leaves useSaml false when the setting is missing or not a boolean, and the page
        // then does nothing.
        Boolean.TryParse(ConfigurationManager.AppSettings["useSaml"], out useSaml);

        if (useSaml)
        {
            string errorLocation = "";
            // The form field name defaults to SamlResponse unless samlPostKey overrides it.
            string samlPostKey = "SamlResponse";
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["samlPostKey"]))
            {
                samlPostKey = ConfigurationManager.AppSettings["samlPostKey"];
            }

            string postedSaml = Request.Form[samlPostKey];
            if (!string.IsNullOrEmpty(postedSaml))
            {
                try
                {
                    // The posted value is Base64 of UTF-8 XML; bad Base64 or bad XML throws into
                    // the catch below.
                    postedSaml = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(postedSaml));
                    XmlDocument samlDocument = new XmlDocument();
                    // Signature digests are computed over the exact text, so altered whitespace
                    // would make CheckSignature fail.
                    samlDocument.PreserveWhitespace = true;
                    // A null resolver stops LoadXml from fetching external DTDs or entities.
                    samlDocument.XmlResolver = null;
                    samlDocument.LoadXml(postedSaml);
                    XmlNamespaceManager nsMan = new XmlNamespaceManager(new NameTable());
                    nsMan.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
                    nsMan.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

                    // --1 Validate signature if present
                    XmlNode signedNode = samlDocument.DocumentElement;
                    // Takes the first ds:Signature anywhere in the document; its parent then
                    // serves as the signed element for every later lookup.
                    XmlNode thisSig = samlDocument.SelectSingleNode(@"//ds:Signature", nsMan);
                    if (thisSig != null)
                    {
                        XmlElement signatureElement = (XmlElement)thisSig;
                        signedNode = signatureElement.ParentNode;

                        // The signature id sits ABOVE the signature in the document, so we'll take what we need and 
                        // build a new document element from which we cna verify the doc
                        XmlDocument doc = new XmlDocument();
                        // Only the signature's parent and its subtree are copied, so that element
                        // is the root the signature is checked against.
                        doc.AppendChild(doc.ImportNode(signatureElement.ParentNode, true));
                        SignedXml signedXml = new SignedXml(doc);

                        XmlNodeList nodeList = doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#");
                        bool coreValid = false;
                        // The copied element must hold exactly one signature; zero or several
                        // throw.
                        if (nodeList.Count == 1)
                        {
                            signedXml.LoadXml((XmlElement)nodeList[0]);
                            // With no argument, CheckSignature uses the key found in the
                            // signature's own KeyInfo, so this step proves integrity but not who
                            // signed.
                            coreValid = signedXml.CheckSignature();
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("Signature", nodeList.Count, "Saml did not contain one and only one signature node");
                        }


                        if (!coreValid)
                        {
                            throw new ArgumentException("Signature of Saml is not valid");
                        }
                        else
                        {
                            // compare to the configured cert
                            Boolean signingCertValid = false;
                            String certificateAsBase64 = ConfigurationManager.AppSettings["samlCert"];
                            if (!string.IsNullOrEmpty(certificateAsBase64))
                            {
                                // Passing true checks the signature against this certificate's key
                                // alone, without building or validating a certificate chain.
                                signingCertValid = signedXml.CheckSignature(new X509Certificate2(Convert.FromBase64String(certificateAsBase64)), true);
                            }
                            else
                            {
                                // No signer is trusted without a configured certificate.
                                signingCertValid = false;
                            }

                            if (!signingCertValid)
                            {
                                throw new ArgumentException("Certificate in Saml does not match known certificate");
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Saml document not signed");
                    }


                    // --2 Validate Time ranges if present
                    XmlNode conditionsNode = signedNode.SelectSingleNode(@".//saml:Conditions", nsMan);
                    // Conditions is looked up under the signed element only; when the node or
                    // either attribute is absent, that check is skipped.
                    if (conditionsNode != null)
                    {
                        DateTime now = DateTime.UtcNow;

                        XmlAttribute notBefore = conditionsNode.Attributes["NotBefore"];
                        if (notBefore != null)
                        {
                            // Parsed with the invariant culture and converted to UTC to match now;
                            // a value that does not parse throws into the catch.
                            DateTime notBeforeAsDateTime = Convert.ToDateTime(notBefore.Value, System.Globalization.CultureInfo.InvariantCulture).ToUniversalTime();
                            // NotBefore is inclusive: a token that becomes valid at this exact
                            // instant passes.
                            if (now < notBeforeAsDateTime)
                            {
                                throw new ArgumentException("Saml token NotBefore condition validation failed");
                            }
                        }

                        XmlAttribute notOnOrAfter = conditionsNode.Attributes["NotOnOrAfter"];
                        if (notOnOrAfter != null)
                        {
                            DateTime notOnOrAfterAsDateTime = Convert.ToDateTime(notOnOrAfter.Value, CultureInfo.InvariantCulture).ToUniversalTime();
                            // NotOnOrAfter is exclusive: the token fails from that instant on.
                            if (now >= notOnOrAfterAsDateTime)
                            {
                                throw new ArgumentException("Saml token NotOnOrAfter condition validation failed");
                            }
                        }
                    }

                    // --3 Validate Issuer
                    string configuredIssuer = ConfigurationManager.AppSettings["samlIssuer"];
                    // The Issuer is checked only when samlIssuer is configured, and the comparison
                    // ignores case.
                    if (!string.IsNullOrEmpty(configuredIssuer))
                    {
                        XmlNode issuerNode = signedNode.SelectSingleNode(@".//saml:Issuer", nsMan);
                        if (issuerNode == null)
                        {
                            throw new ArgumentOutOfRangeException("issuerNode", "Issuer", "Missing Issuer node");
                        }
                        else if (issuerNode.InnerText.ToLower() != configuredIssuer.ToLower())
                        {
                            throw new ArgumentOutOfRangeException("IssuerNode", issuerNode.InnerText, "Issuer does not match configured value");
                        }
                    }

                    // --4 Process login
                    XmlNode nameIdNode = signedNode.SelectSingleNode(@".//saml:Subject", nsMan);

                    // --4a Subject was not required before, but it probably is now, but we'll hedge our bets
                    if (nameIdNode == null)
                    {
                        // Without a Subject node, the login field is searched for across the whole
                        // signed element.
                        nameIdNode = signedNode;
                    }

                    string subjectUserIdField = ConfigurationManager.AppSettings["samlSubjectUserIdField"];
                    if(string.IsNullOrEmpty(subjectUserIdField)){
                        throw new ArgumentException("samlSubjectUserIdField not supplied");
                    }

                    // The setting names an element in the assertion namespace, so NameID gives
                    // .//saml:NameID; the node's inner text is the login.
                    XmlNode loginNode = nameIdNode.SelectSingleNode(@".//saml:" + subjectUserIdField, nsMan);
                    if (loginNode == null)
                    {
                        throw new ArgumentOutOfRangeException("LoginNode", subjectUserIdField, "Could not locate node containing logon value");
                    }

                    string login = loginNode.InnerText;
                    // The outcome is read further down through WebUser.LoginResult.
                    ProcessLogin(login, AuthenticationMethod.PortalAuthentication, false);
                }
                catch (Exception ex)
                {
                    // A non-empty errorLocation marks failure and is also the key passed to the
                    // error page.
                    errorLocation = "SamlValidationFailure";

                    NameValueCollection details = new NameValueCollection();
                    details.Add("postedSaml", postedSaml);
                    ExceptionPrep.LogError(ex, "PortalAuth", "Error processing Saml", details);
                }

                if (!string.IsNullOrEmpty(errorLocation))
                {
                    Utilities.RedirectToError(errorLocation);
                }

                // Routing runs only when the portal check passes and the login succeeded.
                if (this.ValidateFromPortal() && WebUser.LoginResult == LoginResult.LoginSuccess)
                {
                    // check for redirect to original page
                    HttpCookie cookie = Request.Cookies["EmsRoutingCookie"];

                    if (cookie != null)
                    {
                        int reservationId = 0;

                        if (!string.IsNullOrEmpty(cookie.Values["reservationId"]))
                        {
                            reservationId = Obbevo.Core.Utilities.GetInt(cookie.Values["reservationId"]);
                        }

                        int bookingId = 0;
                        int statusId = 0;
                        string action = string.Empty;
                        // The database switch, action, booking id and status id are read only when
                        // dbs is present; otherwise action stays empty and only reservationId can
                        // route.
                        if (!string.IsNullOrEmpty(cookie.Values["dbs"]))
                        {
                            this.ChangeDatabase(string.Empty,
                                                PasswordHelper.TripleDESDecrypt(cookie.Values["dbs"]),
                                                PasswordHelper.TripleDESDecrypt(cookie.Values["dbn"]));

                            action = cookie.Values["action"];

                            if (!string.IsNullOrEmpty(cookie.Values["bookingId"]))
                            {
                                bookingId = Obbevo.Core.Utilities.GetInt(cookie.Values["bookingId"]);
                            }

                            if (!string.IsNullOrEmpty(cookie.Values["statusId"]))
                            {
                                statusId = Obbevo.Core.Utilities.GetInt(cookie.Values["statusId"]);
                            }
                        }

                        Response.Cookies.Remove("EmsRoutingCookie");


                        if(StringComparer.OrdinalIgnoreCase.Compare(action, "GroupCheckIn") == 0)
                        {
                            Utilities.RedirectUser("GroupCheckin.aspx");
                        }

                        if (reservationId > 0)
                        {
                            // A reservation is opened only if the logged-in user owns it;
                            // otherwise no redirect happens here.
                            if (ReservationsDatabase.DoesWebUserOwnReservation(reservationId))
                            {
                                QSBuilder["ReservationId"] = reservationId.ToString(CultureInfo.InvariantCulture);
                                Utilities.RedirectUser("ReservationSummary.aspx", QSBuilder.EncryptedString);
                            }
                        }
                        else if (bookingId > 0)
                        {
                            // reservationId is 0 here, because this branch runs only when it was
                            // not positive.
                            QSBuilder["ReservationId"] = reservationId.ToString(CultureInfo.InvariantCulture);
                            QSBuilder["BookingId"] = bookingId.ToString(CultureInfo.InvariantCulture);

                            // cancel
                            if (StringComparer.OrdinalIgnoreCase.Compare(action, "cancel") == 0)
                            {
                                // cancel matches case-insensitively; any other action, including
                                // an empty one, takes the reconfirm branch and passes the status
                                // id.
                                Utilities.RedirectUser("CancelBookings.aspx", QSBuilder.EncryptedString);
                            }
                            else
                            {
                                // reconfirm
                                QSBuilder["StatusId"] = statusId.ToString(CultureInfo.InvariantCulture);
                                Utilities.RedirectUser("ReconfirmBookings.aspx", QSBuilder.EncryptedString);
                            }
                        }
                    }
                }
            }
        }
    }
    public BaseMasterPage Master
    {
        get { return (BaseMasterPage)this.Page.Master; }
    }
}
