/*
 * Handles a popup that attaches one uploaded file to a reservation held in session. Page_Load sets
 * the form to multipart encoding so the file is posted, and it hides help text. AddAttach_Click
 * finds the session reservation keyed by the tid query value and rejects files over the configured
 * size. It stores the file's name, length, content type and Base64 bytes on that reservation and
 * writes the reservation back to session. A startup script then passes the encoded file name to
 * setAttachment on the client.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Resources;

using Obbevo.Core;
using Obbevo.Web.Core;
using Obbevo.ExceptionHandling;
using Obbevo.License;
using Obbevo.Configuration;
using Obbevo.Security;
using Obbevo.ExceptionHandling;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.License;
using Obbevo.Ems.Web.Sites.VirtualEms;
using Obbevo.Ems.Web.Sites.VirtualEms.Groups;
using BasePage = Obbevo.Ems.Web.Sites.VirtualEms.BasePage;

public partial class PamUploadAttachment : BasePage, IPopupWindow
{
    protected void Page_Load(object sender, EventArgs e)
    {
        this.Form.Enctype = "multipart/form-data";

        this.Master.SuppressHelpText();
    }

    protected void AddAttach_Click(object sender, EventArgs e)
    {
        // Stays -1 when tid is missing or does not parse, so the lookup uses the key
        // Reservation-1.
        int tId = -1;
        string tKeyAsString = Request.QueryString["tid"];

        if (!string.IsNullOrEmpty(tKeyAsString))
        {
            try { tId = Obbevo.Core.Utilities.GetInt(tKeyAsString); }
            catch { }
        }

        // Clears any earlier message so only this click's outcome shows.
        this.Master.OutMessage = "";

        if (Session["Reservation" + tId.ToString()] != null)
        {
            if (this.fileToAttach.PostedFile != null)
            {
                // check for maxLengthExceeded
                HttpPostedFile file = fileToAttach.PostedFile;
                // Integer division: 2,500,000 bytes gives 2500, which fails a limit of 2000; a
                // file under 1000 bytes gives 0 and always passes.
                int fileLength = file.ContentLength;

                // EmsParameters.PamMaxAttachmentSize is in bytes, but our config file stores it in kb so divide EmsParameters.PamMaxAttachmentSize by 1000 to get it in the right units
                if (fileLength / 1000 > EmsParameters.PamMaxAttachmentSize)
                {
                    this.Master.OutMessage = Resources.ScreenText.AttachmentViolatesMaxLength;
                    return;
                }

                byte[] fileBytes = new byte[fileLength];

                file.InputStream.Read(fileBytes, 0, fileLength);

                Obbevo.Ems.Web.Sites.VirtualEms.Reservations.Reservation res = (Obbevo.Ems.Web.Sites.VirtualEms.Reservations.Reservation)Session["Reservation" + tId.ToString()];

                // Path.GetFileName drops any directory part sent with the name, so
                // C:\docs\plan.pdf becomes plan.pdf.
                res.AttachmentName = Path.GetFileName(file.FileName);
                res.AttachmentLength = fileLength;
                res.AttachmentContentType = fileToAttach.PostedFile.ContentType;
                res.AttachmentAsBase64String = Convert.ToBase64String(fileBytes, 0, fileLength);


                Session["Reservation" + tId.ToString()] = res;

                // JavaScriptStringEncode keeps quotes or backslashes in the file name from
                // breaking the script's string literal.
                Page.ClientScript.RegisterStartupScript(GetType(), "hideWin", "setAttachment(\"" + HttpUtility.JavaScriptStringEncode(res.AttachmentName) + "\");", true);
            }
        }
    }

    public BaseMasterPage Master
    {
        get { return (BaseMasterPage)this.Page.Master; }
    }
}
