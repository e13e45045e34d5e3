public partial class Controls_UserDefinedQuestions
{
    protected global::System.Web.UI.WebControls.PlaceHolder QuestionsHolder;
}
