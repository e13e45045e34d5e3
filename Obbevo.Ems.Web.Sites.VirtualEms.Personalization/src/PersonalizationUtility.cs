/*
 * Adapts BaseParameters to the current user's personalization options, pointing it at the user's
 * cached PersonalizationOptions table and at EmsPersonalizationDb as its loader. Saving one option
 * writes to the database first and then replaces that single cached entry. Saving a batch of
 * options sends XML together with encrypted old and new passwords, reloads the whole cache through
 * the loader, and reports whether the password update succeeded. The user is resolved from the
 * thread's current principal on each access.
 */
using System;
using System.Data;
using System.Data.Common;
using Obbevo.Configuration;
using Obbevo.Core;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Security;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Personalization
{
    public class PersonalizationUtility : BaseParameters
    {
        #region Utility

        /// <summary>
        /// The base class reads and writes cached values through this property, which returns the
        /// Hashtable held on the current user's identity.
        /// </summary>
        public override System.Collections.Hashtable ParametersTable
        {
            get
            {
                return this.user.PersonalizationOptions;
            }
        }

        public override IConfigurationDb DatabaseObject
        {
            get
            {
                // A new loader is returned on each call, and Refresh uses it to reload the
                // options.
                return new EmsPersonalizationDb();
            }
        }

        #endregion Utility

        #region PersonzalizationOption

        public void SavePersonzalizationOption(string key, string optionValue)
        {
            Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            DbCommand cmd = db.GetStoredProcCommand("vems_PersonalizationOptions_Save");
            db.AddInParameter(cmd, "OptionName", DbType.String, key);
            db.AddInParameter(cmd, "OptionValue", DbType.String, optionValue);
            db.AddInParameter(cmd, "UserId", DbType.Int32, this.user.UserId);
            db.ExecuteNonQuery(cmd);
            // The cached entry is updated only after the write has run, so if ExecuteNonQuery
            // throws, the cache keeps its old value.
            base.ReplaceSingle(key, optionValue);
        }

        public bool SavePersonzalizationOptions(string optionsXml, string oldPassword, string newPassword)
        {
            Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            DbCommand cmd = db.GetStoredProcCommand("vcamp_Save_UserOptions");
            db.AddInParameter(cmd, "OptionsXml", DbType.String, optionsXml);
            // Each password is encrypted and then passed through CleanStringParameter before it is
            // sent.
            db.AddInParameter(cmd, "oldPassword", DbType.String, Utilities.CleanStringParameter(PasswordHelper.Encrypt(oldPassword)));
            db.AddInParameter(cmd, "newPassword", DbType.String, Utilities.CleanStringParameter(PasswordHelper.Encrypt(newPassword)));
            db.AddInParameter(cmd, "UserId", DbType.Int32, this.user.UserId);
            db.AddInParameter(cmd, "AuditName", DbType.String, this.user.AuditName);
            // The output is declared with size 1.
            db.AddOutParameter(cmd, "PasswordUpdateSuccessful", DbType.Boolean, 1);
            db.ExecuteNonQuery(cmd);
            // The cache is reloaded before the output is read, and this happens whether or not the
            // password update succeeded.
            base.Refresh(this.DatabaseObject);

            return Utilities.GetBool(db.GetParameterValue(cmd, "PasswordUpdateSuccessful"));
        }

        private BaseIdentity user
        {
            get
            {
                return (System.Threading.Thread.CurrentPrincipal as ObbevoPrincipal).Identity as BaseIdentity;
            }
        }

        #endregion PersonzalizationOption

    }
}
