namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Help text lookup keys of topics that are not named after a page's help button.
    /// </summary>
    public static class TopicHelp
    {
        public const string VemsReservationRecurrenceHelp = "VEMSReservationRecurrenceHelp";
    }
}
