/*
 * Sets up a cancel-reasons dialog for a reservation on its first request and hands its data to
 * client script. Page_Load binds the reason list and registers cancel-reasons.js. It also
 * registers a startup script that adds each reason to Obbevo.CancelReasons, and a block of global
 * variables holding the cancel link, the requirement flag, messages and the client ids of the
 * reason and notes boxes. RequireCancelReason, ReservationId and DataSource must be set before
 * that first load, since they are read only there.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Obbevo.Core;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Web.Core;
using System.Text;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public partial class Controls_CancelReasonsDiag : System.Web.UI.UserControl {
    private int _requireCancelReason;
    private int _reservationId;
    private DataTable _dt;

    protected void Page_Load(object sender, EventArgs e) {
        if (!Page.IsPostBack) {
            // Only the value 1 marks the reason as required; the same number is written into
            // requireCancelReason in the script below.
            CancelReason.IsRequired = (RequireCancelReason == 1);
            CancelReason.DataSource = DataSource;
            CancelReason.DataBind();

            Page.ClientScript.RegisterStartupScript(GetType(), "loadCrs", buildJsForCancelReasons(DataSource), true);
            Page.ClientScript.RegisterClientScriptInclude("CancelReasonScript", Obbevo.Web.Core.Utilities.ScriptInclude("cancel-reasons.js"));
            ((BasePage)Page).QSBuilder["ReservationId"] = _reservationId.ToString();
            // The appends build one var statement: every part ends in a comma except the last,
            // which closes it with a semicolon, so a new variable must go before that last append.
            StringBuilder csBuilder = new StringBuilder();
            csBuilder.AppendFormat("var emsCancelLink = '{0}',", "ReservationSummary.aspx?"+((BasePage)Page).QSBuilder.EncryptedString); 
            csBuilder.AppendFormat("requireCancelReason = {0},", RequireCancelReason);
            csBuilder.AppendFormat("emsCancelReasonRequired = \"{0}\",", escapeQuotes(Resources.Messages.CancelNotesIsRequired));
            csBuilder.AppendFormat("emsCRBoxId = '{0}',", CancelReason.BoxClientId);
            csBuilder.AppendFormat("emsCRNoteId = '{0}',", CancelNotes.BoxClientId);
            csBuilder.AppendFormat("emsCancelNotesButNoReason = \"{0}\",", escapeQuotes(Resources.Messages.CancelNotesButNoReason));
            csBuilder.AppendFormat("emsCancelReasonTooLong = \"{0}\";", escapeQuotes(Resources.Messages.CancelReasonTooLong));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "crJS", csBuilder.ToString(), true);
			
        }
    }
    
    /// <summary>
    /// Messages go inside double-quoted script strings, so each double quote gets a backslash
    /// before it; for example, Say "no" becomes Say \"no\".
    /// </summary>
    private string escapeQuotes(string toEscape) {
        return toEscape.Replace("\"","\\\"");
    }

    public int RequireCancelReason {
        get { return _requireCancelReason; }
        set { _requireCancelReason = value; }
    }
    
    public int ReservationId {
        get { return _reservationId; }
        set { _reservationId = value; }
    }

    public DataTable DataSource {
        get { return _dt; }
        set { _dt = value; }
    }

    /// <summary>
    /// Writes one Obbevo.CancelReasons.add call per row, placing the ID and RequireNotes values as
    /// they are, without quotes; an empty table gives an empty script.
    /// </summary>
    private string buildJsForCancelReasons(DataTable reasons) {
        StringBuilder jsBuilder = new StringBuilder();
        
        foreach (DataRow dr in reasons.Rows) {
            jsBuilder.AppendFormat("Obbevo.CancelReasons.add(new Obbevo.CancelReason({0}, {1}));", 
                dr["ID"], dr["RequireNotes"]);
        }
        
        return jsBuilder.ToString();
    }
}
