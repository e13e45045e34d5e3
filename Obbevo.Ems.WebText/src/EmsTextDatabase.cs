/*
 * Reads and writes web text items through stored procedures on the database named by
 * Defaults.ConnectionName. Each member gets a new Database from getDb, builds a stored-procedure
 * command, adds its parameters and then either returns the first result table or runs a non-query.
 * The interface methods read and save items. The static edit methods load an item together with
 * culture data, and save text with an audit name.
 */
using System.Data;
using System.Data.Common;
using System.Threading;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Web.Text;
using ITextDatabase = Obbevo.Web.Text.ITextDatabase;

namespace Obbevo.Ems.WebText
{
    public class EmsTextDatabase : ITextDatabase
    {
        #region ITextDatabase Members

        /// <summary>
        /// The culture sent to the procedure is the current thread's culture name, so the same key
        /// can return different rows depending on the calling thread.
        /// </summary>
        public DataTable GetWebTextItem(string lookupKey, int parentId, ParentTypes parentType, int translationId)
        {
            Database dbobj = getDb;
            DbCommand dbcomm = dbobj.GetStoredProcCommand("vems_Get_WebTextItem");

            dbobj.AddInParameter(dbcomm, "lookupKey", DbType.String, lookupKey);
            dbobj.AddInParameter(dbcomm, "parentId", DbType.Int32, parentId);
            dbobj.AddInParameter(dbcomm, "parentType", DbType.Int32, (int)parentType);
            dbobj.AddInParameter(dbcomm, "Culture", DbType.String, Thread.CurrentThread.CurrentCulture.Name);
            dbobj.AddInParameter(dbcomm, "TranslationId", DbType.String, translationId);

            DataSet data = dbobj.ExecuteDataSet(dbcomm);
            // Only the first result set is returned. Any further tables the procedure produces are
            // dropped with the DataSet.
            DataTable value = data.Tables[0];

            return value;
        }

        #endregion

        /// <summary>
        /// Unlike GetWebTextItem, the culture comes from the caller, and isPostBack is passed
        /// through for the procedure to act on.
        /// </summary>
        public static DataSet EditWebTextLoadData(string lookupKey, int parentId, Obbevo.Web.Text.ParentTypes parentType, string culture, int translationId, bool isPostBack)
        {
            Database dbobj = getDb;
            DbCommand dbcomm = dbobj.GetStoredProcCommand("vems_EditWebText_LoadData");

            dbobj.AddInParameter(dbcomm, "lookupKey", DbType.String, lookupKey);
            dbobj.AddInParameter(dbcomm, "parentId", DbType.Int32, parentId);
            dbobj.AddInParameter(dbcomm, "parentType", DbType.Int32, (int)parentType);
            dbobj.AddInParameter(dbcomm, "Culture", DbType.String, culture);
            dbobj.AddInParameter(dbcomm, "TranslationId", DbType.String, translationId);
            dbobj.AddInParameter(dbcomm, "IsPostBack", DbType.Boolean, isPostBack);

            DataSet data = new DataSet();
            // Result sets are named by position. The first becomes "WebTextItem" and the second
            // "Cultures", so callers index the tables by these names and the procedure must return
            // them in that order.
            dbobj.LoadDataSet(dbcomm, data, new string[] { "WebTextItem", "Cultures" });
            return data;
        }

        /// <summary>
        /// Writes the text with an audit name. No culture is sent here, only the translation id.
        /// </summary>
        public static void EditWebTextSave(string lookupKey, int parentId, Obbevo.Web.Text.ParentTypes parentType, int translationId, string text, string auditName)
        {
            Database dbobj = getDb;
            DbCommand dbcomm = dbobj.GetStoredProcCommand("[vems_EditWebText_Save]");

            dbobj.AddInParameter(dbcomm, "lookupKey", DbType.String, lookupKey);
            dbobj.AddInParameter(dbcomm, "parentId", DbType.Int32, parentId);
            dbobj.AddInParameter(dbcomm, "parentType", DbType.Int32, (int)parentType);
            dbobj.AddInParameter(dbcomm, "TranslationId", DbType.String, translationId);
            dbobj.AddInParameter(dbcomm, "AuditName", DbType.String, auditName);
            dbobj.AddInParameter(dbcomm, "Text", DbType.String, text);

            dbobj.ExecuteNonQuery(dbcomm);
        }

        /// <summary>
        /// Runs the procedure on every read of the property. Nothing is cached, so repeated reads
        /// hit the database each time.
        /// </summary>
        public DataTable GetAllWebTextItems
        {
            get
            {
                Database dbobj = getDb;
                DbCommand dbcomm = dbobj.GetStoredProcCommand("vems_Get_AllWebTextItems");

                DataSet data = dbobj.ExecuteDataSet(dbcomm);

                DataTable value = data.Tables[0];

                return value;
            }
        }

        /// <summary>
        /// Like GetAllWebTextItems, each read queries the database again and returns only the first
        /// table.
        /// </summary>
        public DataTable GetTranslations
        {
            get
            {
                Database dbobj = getDb;
                DbCommand dbcomm = dbobj.GetStoredProcCommand("vems_Translations_GetAll");

                DataSet data = dbobj.ExecuteDataSet(dbcomm);
                DataTable value = data.Tables[0];

                return value;
            }
        }

        #region Private Properties

        /// <summary>
        /// Every access creates a new Database for the configured connection name, so no member
        /// shares a Database object with another.
        /// </summary>
        private static Database getDb
        {
            get
            {
                return DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
            }
        }

        #endregion

        #region ITextDatabase Members

        /// <summary>
        /// Saves text by key, parent id and parent type only. It passes no translation, culture or
        /// audit name, unlike EditWebTextSave.
        /// </summary>
        public void SaveWebTextItem(string lookupKey, int parentId, Obbevo.Web.Text.ParentTypes parentType, string text)
        {
            Database dbobj = getDb;
            DbCommand dbcomm = dbobj.GetStoredProcCommand("vems_Save_WebTextItem");

            dbobj.AddInParameter(dbcomm, "lookupKey", DbType.String, lookupKey);
            dbobj.AddInParameter(dbcomm, "parentId", DbType.Int32, parentId);
            dbobj.AddInParameter(dbcomm, "parentType", DbType.Int32, (int)parentType);
            dbobj.AddInParameter(dbcomm, "text", DbType.String, text);

            dbobj.ExecuteNonQuery(dbcomm);
        }

        #endregion
    }
}
