/*
 * Holds site menu entry ids as string constants, each "mnu-" followed by a number.
 */
namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
    /// <summary>
    /// Only const members, so it is used through its type name and never needs an instance; the
    /// numbers have gaps (nothing between mnu-5 and mnu-9), so ids cannot be derived by counting.
    /// </summary>
    public struct MenuIds
    {
        /// <summary>
        /// menu ids look like "mnu-xx" 
        /// </summary>
        public const string Browse = "mnu-1";
        public const string Reservations = "mnu-2";
        public const string MyAccount = "mnu-3";
        public const string Links = "mnu-4";
        public const string BrowseEvents = "mnu-5";
        public const string ViewRequests = "mnu-9";
        public const string Login = "mnu-10";
        public const string LogOut = "mnu-11";
        public const string CreateAccount = "mnu-12";
        public const string EditAccount = "mnu-13";
        public const string Admin = "mnu-14";
        public const string BrowseHelpText = "mnu-15";
        public const string GenerateCustomLink = "mnu-20";
        public const string BrowseFacilites = "mnu-21";
        public const string LocateGroup = "mnu-22";
        public const string BrowseForSpace = "mnu-23";

        public const string AdminFunctions = "mnu-30";
        public const string UserOptions = "mnu-31";
        public const string CheckInCheckOut = "mnu-32";
        public const string Help = "mnu-33";
        public const string VemsUserManual = "mnu-34";
        public const string KnowledgeBase = "mnu-35";
        public const string About = "mnu-36";

        public const string CreateAReservation = "mnu-37";

        /// <summary>
        /// ActAs and TwoFactor sit apart from the other ids, at mnu-48 and mnu-49.
        /// </summary>
        public const string ActAs = "mnu-48";
        public const string TwoFactor = "mnu-49";
    }
}
