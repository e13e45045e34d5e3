namespace Obbevo.Web.Controls
{
    using Obbevo.Web.Core;
    using Obbevo.Web.Text;

    /// <summary>
    /// Choices for where a label is shown next to its control.
    /// </summary>
    public enum DisplayLabelOptions
    {
        None,
        AsRow,
        TopLeft,
        DxControl
    }

    /// <summary>
    /// Choices for how inline help is shown.
    /// </summary>
    public enum InlineHelpDisplayOptions
    {
        None,
        AsImage,
        SimpleText
    }

    /// <summary>
    /// Which date the calendar's today arrow points at (the script's showToday).
    /// </summary>
    public enum TodaysDateOption
    {
        Today,
        DateInTextBox,
        DateInCalendar
    }

}
