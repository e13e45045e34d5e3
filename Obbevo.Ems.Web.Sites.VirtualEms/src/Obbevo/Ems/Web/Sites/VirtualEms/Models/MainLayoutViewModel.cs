#region

using System.Collections.Generic;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Models
{
    public class MainLayoutViewModel
    {
        public List<MenuItem> Menu { get; set; }
    }

    /// <summary>
    /// One navigation entry. ChildMenus holds the sub-entries, which gives a tree.
    /// </summary>
    public class MenuItem
    {
        public string Text { get; set; }
        public string NavigateUrl { get; set; }
        public int Id { get; set; }
        public string Target { get; set; }
        public bool Selectable { get; set; }
        public string IconClass { get; set; }
        public bool IsMainMenuItem { get; set; }
        public bool IsMobile { get; set; }
        public bool IsWebApp { get; set; }

        /// <summary>
        /// Starts empty so child entries can be added at once. The setter accepts null, which
        /// replaces the list.
        /// </summary>
        private IList<MenuItem> _childMenus = new List<MenuItem>();

        public IList<MenuItem> ChildMenus
        {
            get { return _childMenus; }
            set { _childMenus = value; }
        }

        /// <summary>
        /// This is the only constructor, so every item has to be built with its text and URL; the
        /// target may be left out (null: same window).
        /// </summary>
        public MenuItem(string text, string navigateUrl, string target = null)
        {
            Text = text;
            NavigateUrl = navigateUrl;
            Target = target;
        }
    }
}
