namespace Obbevo.Ems.Web.Sites.VirtualEms.Constants
{
    public class ConfirmationTypes
    {
        public const string CreateAccount = "CreateAccount";
        public const string RequestAccount = "RequestAccount";
        public const string PasswordAssistance = "PasswordAssistance";
        public const string ActivateAccount = "ActivateAccount";
        public const string PasswordReset = "PasswordReset";
    }

    public class EmailTypes
    {
        public const string SignUpConfirmation = "SignUpConfirmation";
        public const string SignUpRequest = "SignUpRequest";
        public const string SignUpSuccess = "SignUpSuccess";
        public const string PasswordReset = "PasswordReset";
        public const string PasswordResetSuccess = "PasswordResetSuccess";
    }

    public class Other
    {
        /// <summary>
        /// Stored Procedure for retrieving attachments 
        /// </summary>
        public const string AttachmentStoredProcedure = "vems_Common_GetAttachment";

        /// <summary>
        /// Minimum version of the VSQL interface
        /// </summary>
        public const int VirtualSQLInterface = 6;

        public static int MinPatchNumberForVirtualInterface(int serverVersion)
        {
            switch (serverVersion)
            {
                case 35: return 56; //v3.5.3.56 has min VSQL version
                case 36:return 34; //v3.6.4.34 has min VSQL version
                case 37: return 14;
                case 39: return 4; //v39.4 has min VSQL version
                case 41: return 6; //v41.6 has min VSQL version
                case 42: return 102; //v42.1.3.102 has min VSQL version
                case 43: return 201503021; //v44.1 has min patch of v43.x version
            }

            return -1;
        }
    }
    public class PersonalizationKeys
    {
        public const string Facility = "Facility";
        public const string FacilityDescription = "FacilityDescription";
        public const string Area = "Area";
        public const string FloorDescription = "FloorDescription";
        public const string SetupTypeDescription = "SetupTypeDescription";
        public const string RoomTypeDescription = "RoomTypeDescription";
        public const string Attendance = "Attendance";
        public const string Timezone = "Timezone";
        public const string Floor = "Floor";
        public const string SetupType = "SetupType";
        public const string RoomType = "RoomType";
        public const string EventType = "EventType";
        public const string EventName = "EventName";
        public const string Date = "Date";
        public const string StartTime = "StartTime";
        public const string EndTime = "EndTime";
        public const string PamShowTimeAs = "PamShowTimeAs";
        public const string PamReminder = "PamReminder";
        public const string ResultsAs = "ResultsAs";
        public const string Location = "Location";
        public const string BrowseLocationsFilterValues = "BrowseLocationsFilterValues";
        public const string OverrideLocationAndTimeZoneOnSearch = "OverrideLocationAndTimeZoneOnSearch";
        public const string RoomId = "RoomId";
        public const string Feature = "Feature";
    }

    public class CacheKeys
    {
        /// <summary>
        /// Stores a dataset object
        /// </summary>
        public const string UnauthenticatedUserDataSet = "emsUnauthenticatedUserDataSet";

        /// <summary>
        /// Holidays are scanned at least once a day to determine whether the day would be on a holiday given a recurring pattern value
        /// (e.g. If day falls on 2nd Monday of August, then most likely, that day is a holiday in the United States). By caching
        /// this value, the database doesn't have to be hit for each month that's rendered
        /// </summary>
        public const string Holidays = "emsHolidays";

        public const string ToolTipFields = "emsToolTipFields";
    }

    public class Errors : Obbevo.Web.Core.Constants.Errors
    {
        public const string NoReportSetupId = "NoReportSetupId";
    }
}
