/*
 * Shows user-defined questions in a repeater sorted by Sequence, then Prompt. Each question's
 * nested repeater lists the answers whose UDFTypeId matches the question's Id. Questions and
 * Answers must be set before the first Page_Load binds them, or BindQuestions must be called again
 * afterwards.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

public partial class UdfViewer : UserControl
{
    private DataTable _questions;
    private DataTable _answers;

    protected Repeater udqRepeater;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Page.IsPostBack)
        {
            BindQuestions();
        }
    }

    public void BindQuestions()
    {
        // With no questions set, nothing is bound.
        if (_questions != null)
        {
            var dv = new DataView(_questions, "", "Sequence ASC, Prompt", DataViewRowState.CurrentRows);
            udqRepeater.DataSource = dv;
            udqRepeater.DataBind();
        }
    }

    public DataTable Questions
    {
        get
        {
            return _questions;
        }
        set
        {
            _questions = value;
        }
    }

    public DataTable Answers
    {
        get
        {
            return _answers;
        }
        set
        {
            _answers = value;
        }
    }

    protected void BindAnswers(object sender, RepeaterItemEventArgs e)
    {
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            var row = (DataRowView) e.Item.DataItem;
            var rpt = (Repeater) e.Item.FindControl("udqAnswerRepeater");
            if (rpt == null) return;
            // A question with Id 12 gives the filter "UDFTypeId = 12".
            rpt.DataSource = new DataView(_answers, "UDFTypeId = " + row["Id"], "", DataViewRowState.CurrentRows);
            rpt.DataBind();
        }
    }
    
    protected string FormatLineBreaks(object s)
    {
        // The two-character pairs are replaced before single characters so each pair gives one
        // break; "a\r\nb" becomes "a<br />b", not two breaks.
        return s
            .ToString()
            .Replace("\n\r", "<br />") // occurs when a line is blank
            .Replace("\r\n","<br />")
            .Replace("\n", "<br />")
            .Replace("\r", "<br />");
    }
}
