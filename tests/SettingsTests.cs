// Tests of settings, web text and user options against MariaDB (db/setup.sh must have run),
// through the classes the site calls: EmsParameters/CampusParameters, EmsTextDatabase with
// WebTextCollection, PersonalizationUtility with Personalizer.
using System.ComponentModel;
using System.Data;
using System.Threading;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Web.Sites.VirtualEms.Personalization;
using Obbevo.Ems.WebText;
using Obbevo.Security;
using Obbevo.Web.Text;
using Xunit;

namespace Obbevo.Tests
{
    public class SettingsTests
    {
        private static object run(string sql, string key, object value = null)
        {
            Database db = DatabaseFactory.CreateDatabase("obbevoConnection");
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Key", DbType.String, key);
            db.AddInParameter(cmd, "Value", DbType.Int32, value);
            return db.ExecuteScalar(cmd);
        }

        /// <summary>
        /// Takes an object so that values read earlier through run can be written back unchanged in
        /// the finally blocks.
        /// </summary>
        private static void setNumber(string key, object value)
        {
            run("UPDATE tblRegistry SET Number = @Value WHERE KeyValue = @Key", key, value);
        }

        [Fact]
        public void ChangedSettingShowsAfterRefresh()
        {
            // The original numbers are read before anything changes so that the finally block can
            // put them back.
            object homePage = run("SELECT Number FROM tblRegistry WHERE KeyValue = @Key", "VEMS_DefaultHomePage");
            object sortDirection = run("SELECT Number FROM tblRegistry WHERE KeyValue = @Key", "AcademicBookRoomSortDirection");
            // Refresh comes first so the baseline assertion compares with the current rows, not
            // with values loaded before this test.
            EmsParameters.Refresh();
            // Number comes back as an object and is unboxed to int before the enum cast, so a
            // missing row or a null Number makes this throw.
            Assert.Equal((HomePageTypes)(int)homePage, EmsParameters.DefaultHomePage);
            try
            {
                setNumber("VEMS_DefaultHomePage", (int)HomePageTypes.MyHome);
                setNumber("AcademicBookRoomSortDirection", (int)ListSortDirection.Descending);
                EmsParameters.Refresh();
                Assert.Equal(HomePageTypes.MyHome, EmsParameters.DefaultHomePage);
                // CampusParameters reflects the change after only EmsParameters.Refresh, so that
                // one refresh covers both settings.
                Assert.Equal(ListSortDirection.Descending, CampusParameters.AcademicBookRoomSortDirection);
            }
            finally
            {
                // Restoring and refreshing again leave the registry and the loaded settings as
                // other tests expect them.
                setNumber("VEMS_DefaultHomePage", homePage);
                setNumber("AcademicBookRoomSortDirection", sortDirection);
                EmsParameters.Refresh();
            }
        }

        [Fact]
        public void SavedWebTextIsRead()
        {
            const string key = "SettingsTestsText";
            try
            {
                // As EditWebText.aspx saves (translation 0) and the pages then read through the cleared text list.
                EmsTextDatabase.EditWebTextSave(key, 0, ParentTypes.None, 0, "<p>Saved text</p>", "tests");
                // The shared list is cleared so the next lookup reads the saved row from the
                // database instead of an earlier list.
                WebTextCollection.ClearList();
                var texts = new WebTextCollection { DatabaseObject = new EmsTextDatabase() };
                Assert.Equal("<p>Saved text</p>", texts.GetByLookupKey(key, 0, ParentTypes.None, 0).Text);
                DataSet editor = EmsTextDatabase.EditWebTextLoadData(key, 0, ParentTypes.None, "en-us", 0, false);
                Assert.Equal("<p>Saved text</p>", editor.Tables["WebTextItem"].Rows[0]["Text"]);
            }
            finally
            {
                // Cleanup works by lookup key alone, so it removes every row this test saved under
                // that key.
                run("DELETE FROM tblWebText WHERE LookupKey = @Key", key);
                WebTextCollection.ClearList();
            }
        }

        [Fact]
        public void UserOptionRoundTrips()
        {
            const int userId = 990001;
            // The caller's principal is kept so the finally block can restore it for later tests
            // on this thread.
            var previous = Thread.CurrentPrincipal;
            try
            {
                // Options are saved for whichever user the current principal names.
                Thread.CurrentPrincipal = new ObbevoPrincipal(new BaseIdentity { UserId = userId });
                // The enum is stored as the string of its integer value.
                new PersonalizationUtility().SavePersonzalizationOption("VemsDefaultRoomDisplay", ((int)RoomDisplay.Code).ToString());
                // A new sign-in of the same user starts with no options loaded, so they come from the database.
                Thread.CurrentPrincipal = new ObbevoPrincipal(new BaseIdentity { UserId = userId });
                Assert.Equal(RoomDisplay.Code, Personalizer.DefaultRoomDisplay);
            }
            finally
            {
                Thread.CurrentPrincipal = previous;
                // The key is null and @Value carries the user id, because run binds that parameter
                // as Int32.
                run("DELETE FROM sWebUserOption WHERE WebUserID = @Value", null, userId);
            }
        }
    }
}
