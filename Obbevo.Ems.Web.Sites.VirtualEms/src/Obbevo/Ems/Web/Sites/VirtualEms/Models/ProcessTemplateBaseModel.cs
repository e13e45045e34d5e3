namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    /// <summary>
    /// Model with the most basic information regarging a process template
    /// </summary>
    public class ProcessTemplateBaseModel
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public int Mode { get; set; }
    }
}
