/*
 * Serves an admin page that, for users who pass the session and license checks, exposes a REST
 * settings model as JSON and lists API log files. On the first (non-postback) load, Page_Load
 * loads and serializes the model into JsonViewModel and then fills ErrorLogHolder with HTML table
 * rows.
 */
using System;
using System.IO;
using System.Text;
using Obbevo.Ems.Web.Sites.VirtualEms;
using System.Web;
using Obbevo.Web.Core;
using System.Linq;
using System.Web.UI;
using System.Web.Configuration;
using System.Security.AccessControl;
using System.Web.UI.HtmlControls;
using Obbevo.Ems.Web.Sites.VirtualEms.Models;
using Newtonsoft.Json;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public class Admin_RestAdmin : BasePage
{
    protected HtmlGenericControl ErrorLogHolder;

    public BaseMasterPage Master {
        get { return (BaseMasterPage)base.Master; }
    }

    public string JsonViewModel = string.Empty;

    protected override void OnInit(EventArgs e) {
        base.OnInit(e);
    }

    protected void Page_Load(object sender, EventArgs e) {
        // Returns early only when both hold: the admin role is not open to guests and the session
        // has timed out.
        if (!IsAvailableToGuest(Obbevo.Security.VemsRoles.admin) && DidSessionTimeout())
            return;
        
        SetDefaultHelpLookupKey("VEMSLdapConfigurationHelp");
        AllowedRoles.Add(Obbevo.Security.VemsRoles.admin);
        // Without an authentication license the request is redirected, and the return keeps the
        // rest of the page from being built.
        if (!License.HasAuthenticationLicense)
        {
            Utilities.RedirectToExpectedError("NoPageAccess");
            return;
        }
        Master.RegisterPageCss("ldap-configuration");

        // Postbacks skip this block, so on those requests JsonViewModel stays an empty string.
        if (!Page.IsPostBack)
        {
            RestAdminModel model = new RestAdminModel();
            model.LoadParameters();
            JsonViewModel = JsonConvert.SerializeObject(model);
            buildErrorFileTable();
        }
        
    }

    private void buildErrorFileTable()
    {
        string logfileDirectory;
        StringBuilder sb = new StringBuilder();
        // A configured directory takes precedence; otherwise the path is resolved relative to the
        // current request.
        if (WebConfigurationManager.AppSettings["APILogFileDirectory"] == null) {
            logfileDirectory = HttpContext.Current.Server.MapPath("..\\EmsRestApi\\LogFiles\\");
        } else {
            logfileDirectory = WebConfigurationManager.AppSettings["APILogFileDirectory"];
        }
        
        if (Directory.Exists(logfileDirectory)) {
            DirectoryInfo di = new DirectoryInfo(logfileDirectory);
            FileInfo[] fileInfos = di.GetFiles();
            Array.Sort(fileInfos, new Obbevo.ExceptionHandling.Loggers.CompareFileAttributes(Obbevo.ExceptionHandling.Loggers.CompareFileAttributes.CompareUsing.CreationTime));
            sb.AppendFormat("<tr><td><span>{0}:&nbsp;</span><span class='file-count'>{1}</span></td>", Resources.ScreenText.FileCount, fileInfos.Length);

            // Take(100) keeps the first 100 files in creation-time order, and only those are then
            // ordered newest write first; the count above still covers every file.
            foreach (FileInfo fi in fileInfos.Take(100).OrderByDescending(f => f.LastWriteTime)) {
                sb.AppendFormat("<tr><td><a href='APILogFiles/{0}' target='_blank'>{0}</a></td></tr>", fi.Name);
            }
        } else {
            sb.Append("<tr><td>No Log Files available</td></tr>");
        }
        // Replaces any existing content of the holder.
        ErrorLogHolder.InnerHtml = sb.ToString();
    }

    
    
}
