namespace Obbevo.Web.Controls
{
    using System.Web.UI.WebControls;
    sealed class InputCheckBoxField : CheckBoxField
    {
        public const string CHECKBOX_ID = "CheckBoxButton_{0}";

        public InputCheckBoxField() : base() { }
#if MONO
#else
        protected override void InitializeDataCell(DataControlFieldCell cell, DataControlRowState rowState)
        {
            base.InitializeDataCell(cell, rowState);

            if (cell.Controls.Count == 0)
            {
                CheckBox cb1 = new CheckBox();
                cb1.ID = CHECKBOX_ID;

                cell.Controls.Add(cb1);
            }
        }
#endif
    }
}
