namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    public partial class GenerateCustomLink
    {
        protected global::Obbevo.Web.Controls.DropDownWithLabel FilterType;

        protected global::Obbevo.Web.Controls.DropDownWithLabel Facilities;

        protected global::Obbevo.Web.Controls.TextBoxWithLabel SearchFor;

        protected global::System.Web.UI.WebControls.Button SearchButton;

        protected global::Obbevo.Web.Controls.DropDownWithLabel ItemIds;

        protected global::Obbevo.Web.Controls.DropDownWithLabel DisplayFormat;

        protected global::Obbevo.Web.Controls.TextBoxWithLabel Logo;

        protected global::Obbevo.Web.Controls.TextBoxWithLabel linkTitle;

        protected global::Obbevo.Web.Controls.ObbevoCheckBox IgnoreDisplayOnWeb;

        protected global::Obbevo.Web.Controls.ObbevoCheckBox RollUpToReservation;

        protected global::System.Web.UI.WebControls.Button GenerateLinkButton;
    }
}
