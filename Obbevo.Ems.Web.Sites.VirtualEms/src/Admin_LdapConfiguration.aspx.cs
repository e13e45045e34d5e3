/*
 * Lets an administrator view and change the directory (LDAP) sign-in settings. On the first GET,
 * Page_Load checks the session, the role and the authentication license. It then fills an
 * LdapConfigurationModel with the option lists and the current EmsParameters values and serializes
 * it into JsonViewModel for the page script. On save, saveScreen reads the edited model back as
 * JSON from the posted "LdapConfiguration" field and writes every setting through one database
 * call. It then reloads the parameters, runs a test sign-in into TestResults if a test user is
 * given, and serializes the model again with its password fields blanked.
 */
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Obbevo.Ems.Web.Sites.VirtualEms.Security;
using Obbevo.Security;
using Obbevo.Web.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public partial class Admin_LdapConfiguration : BasePage
{
	// added to JsonViewModel to the properties collected in Page_Load
	public string JsonViewModel = string.Empty;

	// what the directory sign-in with the test fields reported
	public string TestResults = string.Empty;

	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
	}

	/// <summary>
	/// The session-timeout check runs only when the admin role is not open to guests; if
	/// DidSessionTimeout reports a timeout, the rest of the load is skipped.
	/// </summary>
	protected void Page_Load(object sender, EventArgs e)
	{
		if (!BasePage.IsAvailableToGuest(VemsRoles.admin))
		{
			if (this.DidSessionTimeout())
				return;
		}

		SetDefaultHelpLookupKey("VEMSLdapConfigurationHelp");
		AllowedRoles.Add(VemsRoles.admin);

		// if no autentication license do not display anything
		if (!License.HasAuthenticationLicense)
		{
			// Without an authentication license the user is sent to the NoPageAccess error before
			// any directory setting is loaded.
			Utilities.RedirectToExpectedError("NoPageAccess");
			return;
		}

		Master.RegisterPageCss("ldap-configuration");
		// The model is built only on the first request; on a postback JsonViewModel stays empty
		// here, and only saveScreen fills it.
		if (!IsPostBack)
		{
			// should only have to grab from server once - but until that can be proved, do it every time
			// instead of checking for the presense of cookie fields

			var thisModel = new LdapConfigurationModel();

            // auth types
            var authTypeList = new Dictionary<int, string>();
            // Keys are the integer values of the AuthenticationTypes flags, later stored as
            // AuthenticationMethod; Dictionary.Add throws on a repeated key, so each entry must
            // carry a distinct value.
            authTypeList.Add((int)AuthenticationTypes.None, "None");
            authTypeList.Add((int)AuthenticationTypes.Secure, "Secure");
            // Encryption and SecureSocketsLayer share one flag value in System.DirectoryServices,
            // so the OR yields that single value and the two names appear as one choice.
            authTypeList.Add((int)AuthenticationTypes.Encryption | (int)AuthenticationTypes.SecureSocketsLayer, "Encryption/SecureSocketsLayer");
            authTypeList.Add((int)AuthenticationTypes.ReadonlyServer, "ReadonlyServer");
            authTypeList.Add((int)AuthenticationTypes.Anonymous, "Anonymous");
            authTypeList.Add((int)AuthenticationTypes.FastBind, "FastBind");
            authTypeList.Add((int)AuthenticationTypes.Signing, "Signing");
            authTypeList.Add((int)AuthenticationTypes.Sealing, "Sealing");
            authTypeList.Add((int)AuthenticationTypes.Delegation, "Delegation");
            authTypeList.Add((int)AuthenticationTypes.ServerBind, "ServerBind");

			// The projection is lazy and is enumerated only when the model is serialized at the
			// end of this block.
			thisModel.AuthTypes = authTypeList.Select(x => new LdapConfigAuthType { Key = x.Key, Name = x.Value });

			// protocol auth types
			thisModel.ProtocolAuthTypesDS = new List<string>() {
                "Anonymous",
                "Basic",
                "Negotiate",
                "Ntlm",
                "Digest",
                "Sicily",
                "Dpa",
                "Msn",
                "External",
                "Kerberos"
            };

            // find user on vems fields list
            thisModel.FieldToUse = new List<string>() { "Login Name", "External Reference", "Network Id" };



            // active directory stuff
            thisModel.AuthenticateWithLdap          = EmsParameters.LdapAuthenticate;
            // The stored directory account password is never copied into the model, so the page
            // does not receive it; saveScreen still passes whatever LdapUserPassword the page
            // posts.
            thisModel.UseLdapForAssignTemplates     = EmsParameters.LdapUseForTemplateAssignment;
            thisModel.LdapPath                      = EmsParameters.LdapRootPath;
            thisModel.LdapUser                      = EmsParameters.LdapDomainAndUser;
            thisModel.AuthenticationMethod          = EmsParameters.LdapAuthenticationType;
            thisModel.UsingActiveDirectory          = EmsParameters.LdapUseActiveDirectory;
            thisModel.txtLdapNameProperty           = EmsParameters.LdapNameProperty;
            thisModel.txtLdapPhoneProperty          = EmsParameters.LdapPhoneProperty;
            thisModel.LdapAccount                   = EmsParameters.LdapUserId;
            thisModel.txtLdapFullUserId             = EmsParameters.LdapFullUserId;
            thisModel.LdapGroupCatetory             = EmsParameters.LdapGroupCategoryName;
            thisModel.txtLdapGroupName              = EmsParameters.LdapGroupName;
            thisModel.txtLdapGroupMemberName        = EmsParameters.LdapGroupMemberName;
            thisModel.txtLdapGroupMemberUserName    = EmsParameters.LdapGroupMemberUserName;
            thisModel.LdapQueryForSecurityGroups    = EmsParameters.LdapSecurityGroupQuery;
            thisModel.LdapQueryToFindUsers          = EmsParameters.LdapUserQuery;
            thisModel.LdapQueryToFindUsersWithSpace = EmsParameters.LdapUserQueryWithSpace;
            thisModel.txtLdapDomainToAppend         = EmsParameters.LdapDomainToAppendToUsers;
            thisModel.LdapDomainList                = EmsParameters.LdapDomainList;

            // protocol options
            thisModel.UseCommunicationOptions       = EmsParameters.LdapUseAdvancedCommOptions;
            thisModel.UseSSL                        = EmsParameters.LdapUseSSL;
            thisModel.CertificatePath               = EmsParameters.LdapCertificatePath;
            thisModel.ProtocolAuthType              = EmsParameters.LdapProtocolAuthenticationType;
            thisModel.SearchRoot                    = EmsParameters.LdapProtocolSearchRoot;
            thisModel.UserSearchFilter              = EmsParameters.LdapProtocolUserSearchFilter;
            thisModel.TokenGroupSearchFilter        = EmsParameters.LdapProtocolGroupSearchFilter;
            // The version travels as a string and is turned back into an int with GetInt when
            // saving.
            thisModel.LdapProtocolVersion           = EmsParameters.LdapProtocolVersion.ToString();

            thisModel.ddlWebUserFieldToUse          = EmsParameters.LdapWebUserFieldToUseForGroupLookup;

            // test options
            thisModel.TestUserId                    = "";
            // Test credentials always start empty; a test sign-in happens only on save, and only
            // when TestUserId is filled.
            thisModel.TestPassword                  = "";
			JsonViewModel = JsonConvert.SerializeObject(thisModel);
		}
	}

	/// <summary>
	/// "Saved" is shown after every save, including one that also ran a test sign-in; the test
	/// outcome is reported separately through TestResults.
	/// </summary>
	protected void SaveButton_Click(object sender, EventArgs e)
	{
		saveScreen();
		Master.OutMessage = "Saved";
	}

	/// <summary>
	/// Perform screen save operations
	/// </summary>
	private void saveScreen()
	{
		// the page posts the settings it shows as the model's JSON
		var thisModel = JsonConvert.DeserializeObject<LdapConfigurationModel>(Request.Form["LdapConfiguration"]);

		// The arguments are positional, so their order must match SaveLdapConfigurationParameters
		// exactly; adding a setting means changing the model field and this argument list
		// together.
		EmsConfigurationDb.SaveLdapConfigurationParameters(thisModel.AuthenticateWithLdap, thisModel.LdapPath,
			thisModel.LdapUser, thisModel.AuthenticationMethod, thisModel.UsingActiveDirectory, thisModel.txtLdapNameProperty,
			thisModel.txtLdapPhoneProperty, thisModel.LdapAccount, thisModel.txtLdapFullUserId, thisModel.LdapGroupCatetory,
			thisModel.txtLdapGroupName, thisModel.txtLdapGroupMemberName, thisModel.txtLdapGroupMemberUserName,
			thisModel.LdapQueryForSecurityGroups, thisModel.LdapQueryToFindUsers, thisModel.LdapQueryToFindUsersWithSpace, thisModel.LdapUserPassword,
			thisModel.txtLdapDomainToAppend, thisModel.LdapDomainList,
			thisModel.UseLdapForAssignTemplates, thisModel.UseCommunicationOptions, thisModel.UseSSL, thisModel.CertificatePath, thisModel.ProtocolAuthType,
			thisModel.SearchRoot, thisModel.UserSearchFilter, thisModel.TokenGroupSearchFilter, Obbevo.Core.Utilities.GetInt(thisModel.LdapProtocolVersion),
			thisModel.ddlWebUserFieldToUse);
		// Placed after the save and before the test sign-in, so every later read of EmsParameters
		// in this request comes after the reload.
		EmsParameters.Refresh();

		// test options: a directory sign-in with the saved settings
		if (!string.IsNullOrEmpty(thisModel.TestUserId))
		{
			// A null test password is sent as an empty string.
			TestResults = VirtualSecurity.TestLdapAuthentication(thisModel.TestUserId, thisModel.TestPassword ?? string.Empty);
		}

		// Both passwords are blanked before the model is serialized back into the page, so neither
		// is echoed in the response.
		thisModel.LdapUserPassword = string.Empty;
		thisModel.TestPassword = string.Empty;
		JsonViewModel = JsonConvert.SerializeObject(thisModel);
	}


	#region Properties
	
	/// <summary>
	/// Access the master page we need to present for this particular page
	/// </summary>
	public new BaseMasterPage Master
	{
		get
		{
			// The cast exposes members such as OutMessage and RegisterPageCss; it throws if the
			// page is given a master of another type.
			return (BaseMasterPage)base.Master;
		}
	}

	#endregion
}
