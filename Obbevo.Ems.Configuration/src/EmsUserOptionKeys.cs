/*
 * Holds the fixed key strings that name configuration settings, each tagged with four boolean
 * attributes: IsUserOption, IsParameter, IsIntblUserOptionByDefault and IsIntblRegistryByDefault.
 * The class has no behaviour; callers pass these constants wherever a setting key is needed, so
 * the string value, not the constant's identifier, is what gets matched. Because the members are
 * const, their values are compiled into every calling assembly, and changing one means rebuilding
 * those callers as well.
 */
using Obbevo.Core;
using Obbevo.Data;


namespace Obbevo.Ems.Configuration
{
    /// <summary>
    /// Keys come in groups of display, sort property and sort direction for each list, but the four
    /// flags differ inside a group, so a new key's flags should be set from its own needs rather
    /// than copied from the line above.
    /// </summary>
    public class EmsUserOptionKeys
    {
        /// <summary>
        /// This combination is the most common one here, with user option and parameter both true
        /// and both default flags false, and most display and sort-direction keys use it.
        /// </summary>
        [IsUserOption(true),IsParameter(true),IsIntblUserOptionByDefault(false),IsIntblRegistryByDefault(false)]
        public const string CampusDefaultRoomDisplay = "CampusDefaultRoomDisplay";

        /// <summary>
        /// Unlike the CampusDefault display keys, this one sets IsIntblUserOptionByDefault to true.
        /// So do the other AcademicBook display, display-text, start-hour and tooltip keys, and the
        /// course colour key.
        /// </summary>
        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookRoomDisplay = "AcademicBookRoomDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultBuildingDisplay = "CampusDefaultBuildingDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultTermDisplay = "CampusDefaultTermDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultSubjectDisplay = "CampusDefaultSubjectDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultAcademicUnitDisplay = "CampusDefaultAcademicUnitDisplay";

        /// <summary>
        /// The four CampusDefault sort keys from here on are parameters with IsUserOption false,
        /// while the CampusDefault display keys above are marked as both.
        /// </summary>
        [IsUserOption(false),IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultRoomSortProperty = "CampusDefaultRoomSortProperty";

        [IsUserOption(false),IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultBuildingSortProperty = "CampusDefaultBuildingSortProperty";

        [IsUserOption(false),IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultRoomSortDirection = "CampusDefaultRoomSortDirection";

        [IsUserOption(false),IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultBuildingSortDirection = "CampusDefaultBuildingSortDirection";

        /// <summary>
        /// By contrast, the AcademicBook room and building sort keys are marked as both user
        /// options and parameters.
        /// </summary>
        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string AcademicBookRoomSortProperty = "AcademicBookRoomSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string AcademicBookRoomSortDirection = "AcademiceBookRoomSortDirection";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookBuildingDisplay = "AcademicBookBuildingDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string AcademicBookBuildingSortProperty = "AcademicBookBuildingSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string AcademicBookBuildingSortDirection = "AcademicBookBuildingSortDirection";

        /// <summary>
        /// The campus drop-down keys come in triples of display, sort property and sort direction
        /// for building, room, term, subject and academic unit.
        /// </summary>
        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusBuildingDropDownDisplay = "CampusBuildingDropDownDisplay";

        /// <summary>
        /// The sort-property keys for the campus building, room and subject drop-downs and for both
        /// Vems drop-downs are user options with IsParameter false. The term and academic-unit
        /// sort-property keys keep IsParameter true.
        /// </summary>
        [IsUserOption(true), IsParameter(false), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusBuildingDropDownSortProperty = "CampusBuildingDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusBuildingDropDownSortDirection = "CampusBuildingDropDownSortDirection";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusRoomDropDownDisplay = "CampusRoomDropDownDisplay";

        [IsUserOption(true), IsParameter(false), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusRoomDropDownSortProperty = "CampusRoomDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusRoomDropDownSortDirection = "CampusRoomDropDownSortDirection";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookDisplayText = "AcademicBookDisplayText";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookStartHour = "AcademicBookStartHour";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookTipUnpublishedShowDate = "AcademicBookTipUnpublishedShowDate";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookTipUnpublishedShowInstructor = "AcademicBookTipUnpublishedShowInstructor";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookTipUnpublishedShowRoom = "AcademicBookTipUnpublishedShowRoom";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookTipUnpublishedShowSetup = "AcademicBookTipUnpublishedShowSetup";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(false)]
        public const string AcademicBookTipUnpublishedShowTime = "AcademicBookTipUnpublishedShowTime";

        /// <summary>
        /// This is the only key with IsIntblRegistryByDefault set to true; every other attributed
        /// key sets it to false.
        /// </summary>
        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(true), IsIntblRegistryByDefault(true)]
        public const string CampusAcademicBookCourseColor = "CampusAcademicBookCourseColor";

        /// <summary>
        /// All four flags are false, so by these attributes this key is neither a user option nor a
        /// parameter.
        /// </summary>
        [IsUserOption(false), IsParameter(false), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusSelectedRowHighlightColor = "CampusSelectedRowHighlightColor";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusTermDropDownDisplay = "CampusTermDropDownDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusTermDropDownSortProperty = "CampusTermDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusTermDropDownSortDirection = "CampusTermDropDownSortDirection";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusSubjectDropDownDisplay = "CampusSubjectDropDownDisplay";

        [IsUserOption(true), IsParameter(false), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusSubjectDropDownSortProperty = "CampusSubjectDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusSubjectDropDownSortDirection = "CampusSubjectDropDownSortDirection";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusAcademicUnitDropDownDisplay = "CampusAcademicUnitDropDownDisplay";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusAcademicUnitDropDownSortProperty = "CampusAcademicUnitDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusAcademicUnitDropDownSortDirection = "CampusAcademicUnitDropDownSortDirection";

        /// <summary>
        /// The row-count key uses the common pattern: a user option and a parameter, with both
        /// default flags false.
        /// </summary>
        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VirtualCampusBrowserRowCount = "VirtualCampusBrowserRowCount";

        /// <summary>
        /// Like the CampusDefault sort keys, this key and the next are parameters with IsUserOption
        /// false.
        /// </summary>
        [IsUserOption(false), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusDefaultSeatFillPercentage = "CampusDefaultSeatFillPercentage";

        [IsUserOption(false), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string CampusHideCrossListGridWhenEmpty = "CampusHideCrossListGridWhenEmpty";

        /// <summary>
        /// This is the only key with no attributes at all. Having no flags attached is different
        /// from having all four set to false, as the highlight colour key does.
        /// </summary>
        public const string CampusShowHelpText = "CampusShowHelpText";
      
        /// <summary>
        /// The Vems drop-down keys repeat the campus building and room pattern. Display and sort
        /// direction are user options and parameters, while sort property is a user option only.
        /// </summary>
        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VemsBuildingDropDownDisplay = "VemsBuildingDropDownDisplay";

        [IsUserOption(true), IsParameter(false), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VemsBuildingDropDownSortProperty = "VemsBuildingDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VemsBuildingDropDownSortDirection = "VemsBuildingDropDownSortDirection";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VemsRoomDropDownDisplay = "VemsRoomDropDownDisplay";

        [IsUserOption(true), IsParameter(false), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VemsRoomDropDownSortProperty = "VemsRoomDropDownSortProperty";

        [IsUserOption(true), IsParameter(true), IsIntblUserOptionByDefault(false), IsIntblRegistryByDefault(false)]
        public const string VemsRoomDropDownSortDirection = "VemsRoomDropDownSortDirection";
    }
}
