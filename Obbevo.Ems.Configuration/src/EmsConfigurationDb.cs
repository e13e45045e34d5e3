/*
 * Reads and writes EMS configuration through the database named by Defaults.ConnectionName,
 * creating a new database object in every member rather than holding one. The instance
 * GetParameters meets the IConfigurationDb contract by returning an open reader over the common
 * parameters procedure, while the profile overload is refused. The static members save sign-in
 * settings for REST, LDAP and PAM, count time zones, and fetch images and holidays. The save
 * methods bind every argument as a named parameter, and each name must match the SQL text or
 * stored procedure.
 */
using System;
using System.Data;
using System.Data.Common;
using Obbevo.Configuration;
using Obbevo.Core;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Security;

namespace Obbevo.Ems.Configuration
{
    public class EmsConfigurationDb : IConfigurationDb
    {
        #region Constants

        /// <summary>
        /// Procedure name used by GetParameters; the other members name their procedures inline.
        /// </summary>
        const string spGetParameters = "vcamp_Common_GetParameters";

        #endregion

        #region Methods


        /// <summary>
        /// The reader from ExecuteReader goes back to the caller, who is left to close it.
        /// </summary>
        public IDataReader GetParameters()
        {
            var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            return db.ExecuteReader(CommandType.StoredProcedure, spGetParameters);
        }

        public static void SaveRestAdminParameters(string everydayAppConfigJson, string openIDURL, int openIDMethod,
            string headerVariable, bool persist, int persistMinutes, bool require2fa, string samlFormPostAttr,
            string samlIdentAttr, int samlIdentField, string samlIdpIssuer, string samlSpIssuer,
            string samlIdpRedirectUrl, string samlSpCallbackUrl, string samlIdpCertPath,
            string samlSpCertPathPrivate, string samlSpCertPathPublic)
        {
            var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            // Seventeen UPDATE statements against tblRegistry, one per setting, joined with
            // newlines into one batch and sent in a single ExecuteNonQuery. Each statement finds
            // its row by keyvalue and writes one column (Text, Number or Memo) chosen per key. A
            // keyvalue with no row updates nothing and raises no error.
            string sql = "update tblRegistry set memo = @appConfig where keyvalue = 'MOBILE_EverydayAppConfigJson'" + Environment.NewLine +
                         "update tblRegistry set Text = @openIDURL where keyvalue = 'OpenIdProviderUserInfoURL'" + Environment.NewLine +
                         "update tblRegistry set Number = @openIDMethod where keyvalue = 'OpenIdProviderHttpMethod'" + Environment.NewLine +
                         "update tblRegistry set Text = @headerVar where keyvalue = 'Mobile_AuthHeaderVariable'" + Environment.NewLine +
                         "update tblRegistry set Number = @persist where keyvalue = 'MOBILE_PersistAuthentication'" + Environment.NewLine +
                         "update tblRegistry set Number = @persistMinutes where keyvalue = 'MOBILE_MinutesToRememberLogin'" + Environment.NewLine +
                         "update tblRegistry set Number = @require2fa, DisplayValue = '" + (require2fa ? "Yes" : "No") + "' where keyvalue = 'MOBILE_Require2fa'" + Environment.NewLine +
                         "update tblRegistry set Text = @samlFormPostAttr where keyvalue = 'SAML_HttpFormPostAttribute'" + Environment.NewLine +
                         "update tblRegistry set Text = @samlIdentAttr where keyvalue = 'SAML_IdentityAttributeName'" + Environment.NewLine +
                         "update tblRegistry set Number = @samlIdentField where keyvalue = 'SAML_IdentityField'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlIdpIssuer where keyvalue = 'SAML_IdpIssuer'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlSpIssuer where keyvalue = 'SAML_SPIssuer'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlIdpRedirectUrl where keyvalue = 'SAML_IdpRedirectURL'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlSpCallbackUrl where keyvalue = 'SAML_SPCallbackURL'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlIdpCertPath where keyvalue = 'SAML_IdpCertPublicPath'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlSpCertPathPrivate where keyvalue = 'SAML_SPCertPrivatePath'" + Environment.NewLine +
                         "update tblRegistry set Memo = @samlSpCertPathPublic where keyvalue = 'SAML_SPCertPublicPath'" + Environment.NewLine;

            // The parameter names below are the batch's @ names without the prefix, and some
            // differ from the argument names, such as headerVariable bound as headerVar and
            // everydayAppConfigJson as appConfig.
            var dbCommand = db.GetSqlStringCommand(sql);
            db.AddInParameter(dbCommand, "appConfig", DbType.String, everydayAppConfigJson);
            db.AddInParameter(dbCommand, "openIDURL", DbType.String, openIDURL);
            db.AddInParameter(dbCommand, "openIDMethod", DbType.Int32, openIDMethod);
            db.AddInParameter(dbCommand, "headerVar", DbType.String, headerVariable);
            // persist is a bool bound with DbType.Int32 for the Number column; converting the flag
            // is left to the data provider.
            db.AddInParameter(dbCommand, "persist", DbType.Int32, persist);
            db.AddInParameter(dbCommand, "persistMinutes", DbType.Int32, persistMinutes);
            // The Number column gets the bound flag, while DisplayValue was written into the SQL
            // text as the literal 'Yes' or 'No'. For true, the row gets DisplayValue 'Yes'.
            db.AddInParameter(dbCommand, "require2fa", DbType.Int32, require2fa);
            db.AddInParameter(dbCommand, "samlFormPostAttr", DbType.String, samlFormPostAttr);
            db.AddInParameter(dbCommand, "samlIdentAttr", DbType.String, samlIdentAttr);
            db.AddInParameter(dbCommand, "samlIdentField", DbType.Int32, samlIdentField);
            db.AddInParameter(dbCommand, "samlIdpIssuer", DbType.String, samlIdpIssuer);
            db.AddInParameter(dbCommand, "samlSpIssuer", DbType.String, samlSpIssuer);
            db.AddInParameter(dbCommand, "samlIdpRedirectUrl", DbType.String, samlIdpRedirectUrl);
            db.AddInParameter(dbCommand, "samlSpCallbackUrl", DbType.String, samlSpCallbackUrl);
            db.AddInParameter(dbCommand, "samlIdpCertPath", DbType.String, samlIdpCertPath);
            db.AddInParameter(dbCommand, "samlSpCertPathPrivate", DbType.String, samlSpCertPathPrivate);
            db.AddInParameter(dbCommand, "samlSpCertPathPublic", DbType.String, samlSpCertPathPublic);

            db.ExecuteNonQuery(dbCommand);
        }

        public static void SaveLdapConfigurationParameters(bool useLdapAuthentication, string ldapPath,
            string ldapUser, int authenticationType, bool usingAD, string nameProperty,
            string phoneProperty, string accountNameProperty, string fullUserId, string groupCategory,
            string groupName, string groupMemberName, string groupMemberUserName,
            string queryForSecurityGroups, string queryForUsers, string queryForUsersWithSpace, string userPassword, string domainToAppendToUsers, string ldapDomainList, 
            bool useLdapForTemplateAssignment, bool useAdvancedCommOptions, bool useSSL, string certPath, int protocolAuthType, string protocolSearchRoot, 
            string protocolUserSearchFilter, string protocolGroupSearchFilter,int protocolVersion, int webUserfieldToUseForGroups)
        {
            var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            // All LDAP settings go to one stored procedure in a single call. Several procedure
            // names differ from the argument names, for example usingAD as usingActiveDirectory,
            // userPassword as ldapUserPassword and ldapDomainList as DomainList.
            var dbCommand = db.GetStoredProcCommand("vems_Configuration_SaveLdapParameters");
            db.AddInParameter(dbCommand, "useLdapAuthentication", DbType.Boolean, useLdapAuthentication);
            db.AddInParameter(dbCommand, "ldapPath", DbType.String, ldapPath);
            db.AddInParameter(dbCommand, "ldapUser", DbType.String, ldapUser);
            db.AddInParameter(dbCommand, "authenticationType", DbType.Int32, authenticationType);
            db.AddInParameter(dbCommand, "usingActiveDirectory", DbType.Boolean, usingAD);
            db.AddInParameter(dbCommand, "nameProperty", DbType.String, nameProperty);
            db.AddInParameter(dbCommand, "phoneProperty", DbType.String, phoneProperty);
            db.AddInParameter(dbCommand, "accountNameProperty", DbType.String, accountNameProperty);
            db.AddInParameter(dbCommand, "fullUserId", DbType.String, fullUserId);
            db.AddInParameter(dbCommand, "groupCategory", DbType.String, groupCategory);
            db.AddInParameter(dbCommand, "groupName", DbType.String, groupName);
            db.AddInParameter(dbCommand, "groupMemberName", DbType.String, groupMemberName);
            db.AddInParameter(dbCommand, "groupMemberUserName", DbType.String, groupMemberUserName);
            db.AddInParameter(dbCommand, "queryForSecurityGroups", DbType.String, queryForSecurityGroups);
            db.AddInParameter(dbCommand, "queryForUsers", DbType.String, queryForUsers);
            db.AddInParameter(dbCommand, "queryForUsersWithSpace", DbType.String, queryForUsersWithSpace);
            // The password is the only LDAP value changed before binding. It is encrypted by
            // PasswordHelper.TripleDESEncrypt, and that result goes through CleanStringParameter,
            // so the procedure receives the resulting text rather than the password as passed in.
            db.AddInParameter(dbCommand, "ldapUserPassword", DbType.String, Utilities.CleanStringParameter(PasswordHelper.TripleDESEncrypt(userPassword)));
            db.AddInParameter(dbCommand, "DomainToAppendToUsers", DbType.String, domainToAppendToUsers);
            db.AddInParameter(dbCommand, "DomainList", DbType.String, ldapDomainList);
            db.AddInParameter(dbCommand, "useLdapForTemplateAssignment", DbType.Boolean, useLdapForTemplateAssignment);
            db.AddInParameter(dbCommand, "useAdvancedCommOptions", DbType.Boolean, useAdvancedCommOptions);
            db.AddInParameter(dbCommand, "useSSL", DbType.Boolean, useSSL);
            db.AddInParameter(dbCommand, "certPath", DbType.String, certPath);
            db.AddInParameter(dbCommand, "protocolAuthType", DbType.Int32, protocolAuthType);
            db.AddInParameter(dbCommand, "protocolSearchRoot", DbType.String, protocolSearchRoot);
            db.AddInParameter(dbCommand, "protocolUserSearchFilter", DbType.String, protocolUserSearchFilter);
            db.AddInParameter(dbCommand, "protocolGroupSearchFilter", DbType.String, protocolGroupSearchFilter);
            db.AddInParameter(dbCommand, "protocolVersion", DbType.Int32, protocolVersion);
            db.AddInParameter(dbCommand, "WebUserFieldToUseForGroups", DbType.Int32, webUserfieldToUseForGroups);


            db.ExecuteNonQuery(dbCommand);
        }

        public static void SavePamConfiguration(string pamUser, string userPassword, int pamProvider,
            string messageToAppend, string detailsLink, string organizersLink,
            bool allowAttachments, string maxAttachmentSize)
        {
            var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            var dbCommand = db.GetStoredProcCommand("vems_PamConfiguration_Save");

            db.AddInParameter(dbCommand, "UserName", DbType.String, pamUser);
            // Only CleanStringParameter is applied to this password before binding; the other
            // string arguments are bound as given.
            db.AddInParameter(dbCommand, "Password", DbType.String, Utilities.CleanStringParameter(userPassword));
            db.AddInParameter(dbCommand, "messageToAppend", DbType.String, messageToAppend);
            db.AddInParameter(dbCommand, "detailsLink", DbType.String, detailsLink);
            db.AddInParameter(dbCommand, "organizersLink", DbType.String, organizersLink);
            db.AddInParameter(dbCommand, "allowAttachments", DbType.Boolean, allowAttachments);
            // maxAttachmentSize arrives as a string but is bound as Int32, so its text must
            // convert to an integer when the command runs.
            db.AddInParameter(dbCommand, "MaxAttachmentSize", DbType.Int32, maxAttachmentSize);
            db.AddInParameter(dbCommand, "PamProvider", DbType.Int32, pamProvider);

            db.ExecuteNonQuery(dbCommand);
        }


        public static int CountOfTimezones
        {
            get
            {
                // Each read creates a new database object and runs the procedure, so every read of
                // this property costs a round trip.
                var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

                var dbCommand = db.GetStoredProcCommand("vems_Configuration_CountOfTimezones");

                // The output parameter is sized 4, the width of an Int32; the count comes back
                // only through this parameter, not as a result set.
                db.AddOutParameter(dbCommand, "CountOfTimezones", DbType.Int32, 4);

                db.ExecuteNonQuery(dbCommand);

                // GetParameterValue reads the output after execution, and Utilities.GetInt turns
                // that object into the int returned.
                return Utilities.GetInt(db.GetParameterValue(dbCommand, "CountOfTimezones"));
            }
        }

        /// <summary>
        /// Retrieve the image stream by ID
        /// </summary>
        public static IDataReader GetImage(Int32 imageId)
        {
            var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            var dbCommand = db.GetStoredProcCommand("vems_ImageViewer_GetImage");

            db.AddInParameter(dbCommand, "ImageId", DbType.Int32, imageId);
            // The image comes back as an open reader that the caller must close; nothing here
            // reads or checks the row.
            return db.ExecuteReader(dbCommand);
        }

        /// <summary>
        /// Retrieve the holidays for the business day controls
        /// </summary>
        public static DataTable GetHolidays()
        {
            var db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            var dbCommand = db.GetStoredProcCommand("vems_Common_GetHolidays");

            // The row limit is read from EmsParameters.HiddentNumberOfHolidayRecords on every
            // call.
            db.AddInParameter(dbCommand, "RowCount", DbType.Int32, EmsParameters.HiddentNumberOfHolidayRecords);
            // Only the first result set is kept; a procedure that returned none would make
            // Tables[0] throw.
            var dt = db.ExecuteDataSet(dbCommand).Tables[0];
            // EncodeText runs on the table before it is returned, with EmsParameters.EncodeText
            // passed as its first argument, so callers receive the table after that step.
            Obbevo.Web.Core.Utilities.EncodeText(EmsParameters.EncodeText, dt);
            return dt;
        }


        #endregion

        #region IConfigurationDb Members

        /// <summary>
        /// The profile-specific overload of the interface throws on every call, so callers must use
        /// the parameterless GetParameters.
        /// </summary>
        public IDataReader GetParameters(int profileId)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
