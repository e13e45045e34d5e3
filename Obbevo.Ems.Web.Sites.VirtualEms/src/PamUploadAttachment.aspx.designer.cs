public partial class PamUploadAttachment
{
    protected global::System.Web.UI.WebControls.FileUpload fileToAttach;

    protected global::System.Web.UI.WebControls.Button AddAttach;
}
