namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    ///     Class provides access to a constructed email that is brought back from the service.
    /// </summary>
    public class ConfirmationEmail
    {
        /// <summary>
        /// Subject and body arrive already built and are only carried through here.
        /// </summary>
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
