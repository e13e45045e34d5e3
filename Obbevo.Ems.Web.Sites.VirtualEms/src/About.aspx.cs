using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using Obbevo.Core.Configuration;
using Obbevo.Data;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Web.Core;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

/// <summary>
/// Shows product, server and database interface versions and whether the database could be reached.
/// </summary>
public class About : BasePage
{
    #region Code-behind To designer
    protected System.Web.UI.WebControls.Literal VirtualEmsVersion;
    protected System.Web.UI.WebControls.Label OverallVersion;
    protected System.Web.UI.WebControls.Label ConnectionSuccess;
    protected System.Web.UI.WebControls.Label VirtualSQLInterfaceLabel;
    protected System.Web.UI.WebControls.Label SQLPatchNumber;
    protected System.Web.UI.WebControls.Label ServerVersion;
    protected System.Web.UI.WebControls.Label ClientVersionLabel;
    protected System.Web.UI.WebControls.Label ClientSQLInterfaceLabel;
    protected System.Web.UI.WebControls.Label RoomWizardSQLInterfaceLabel;
    protected System.Web.UI.WebControls.Label KioskSQLInterfaceLabel;
    protected System.Web.UI.WebControls.Label MasterCalendarSQLInterfaceLabel;
    #endregion


    protected void Page_Load(object sender, EventArgs e)
    {
        SetDefaultHelpLookupKey("vemsDefaultPageHelp");
      

        //We are adding the full path to root to the page as a
        //client variable so we can access it from javascript
        try
        {
            string fullPathToRoot = Utilities.PathToRoot;
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "FullPathToRoot",
               string.Format(CultureInfo.InvariantCulture, "<script language='javascript'>var fullPathToRoot = '{0}';</script>", fullPathToRoot));

            //Getting the overall version
            AssemblyName[] obbevoAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            // Only the Obbevo.Ems.License reference sets the overall version; if it is absent
            // the label keeps its designer text.
            for (int i = 0; i < obbevoAssemblies.Length; i++)
            {
                if (obbevoAssemblies[i].Name.StartsWith("Obbevo"))
                {
                    // The name match ignores case, while the StartsWith check above is
                    // case-sensitive.
                    if (String.Compare("Obbevo.Ems.License", obbevoAssemblies[i].Name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        OverallVersion.Text = obbevoAssemblies[i].Version.ToString();
                    }
                }
            }
        }
        catch
        {
            //There was a problem accessing the information.
        }

        // Runs outside the try above, so a missing script block or version never stops the
        // database check.
        setDatabaseTable();
    }

    private void setDatabaseTable()
    {
        try
        {
            //Create a database abstraction using the default connection name.
            Database database = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);

            //Getting the version values off the application
            var serverVersion = System.Web.HttpContext.Current.Application["ServerVersion"];
            // Both values come from application state; if either is missing it formats as empty,
            // giving for example "5." rather than an error.
            var serverMinorVersion = System.Web.HttpContext.Current.Application["ServerMinorVersion"];

            //Setting up the command
            DbCommand cmd = database.GetStoredProcCommand("vems_SystemCheck_GetServerVersion");

            //Getting the database data
            DataTable systemCheckTable = database.ExecuteDataSet(cmd).Tables[0];

            // An empty result set throws here and the page reports the connection as failed, even
            // when the database answered.
            ClientVersionLabel.Text = systemCheckTable.Rows[0]["ClientVersion"].ToString();
            ClientSQLInterfaceLabel.Text = systemCheckTable.Rows[0]["ClientSQLInterface"].ToString();
            VirtualSQLInterfaceLabel.Text = systemCheckTable.Rows[0]["VirtualSQLInterface"].ToString();
            RoomWizardSQLInterfaceLabel.Text = systemCheckTable.Rows[0]["RoomWizardSQLInterface"].ToString();
            KioskSQLInterfaceLabel.Text = systemCheckTable.Rows[0]["KioskSQLInterface"].ToString();
            MasterCalendarSQLInterfaceLabel.Text = systemCheckTable.Rows[0]["MasterCalendarSQLInterface"].ToString();
            SQLPatchNumber.Text = systemCheckTable.Rows[0]["PatchNumber"].ToString();
            // Labels filled before a failure keep their values while the connection label shows
            // "No".
            ServerVersion.Text = string.Format("{0}.{1}", serverVersion, serverMinorVersion);

            //Performing any necessary cleanup
            systemCheckTable.Dispose();

            //The connection worked so let's let the user know
            ConnectionSuccess.Text = "Yes";
        }
        catch (Exception)
        {
            //The connection didn't work so let's let the user know.
            ConnectionSuccess.Text = "No";
        }
    }

    public new BaseMasterPage Master { get { return (BaseMasterPage)base.Master; } }
}
