/*
 * Exposes the Campus module's display, sort, color and flag settings as static read-only
 * properties. Each property asks one shared ParameterUtility for a named value and casts the
 * result to the property's type. Many properties pass another property's result as their second
 * argument, so one read can run a chain of lookups. For example, AcademicBookRoomSortProperty
 * reads AcademicBookRoomDisplay, which reads DefaultRoomDisplay, which reads
 * EmsParameters.DefaultRoomDisplay. Nothing is cached in this class: every read goes back to
 * _getter, and Refresh is the only member that acts on the utility itself.
 */
using System;
using System.Data;
using System.Configuration;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Security;

namespace Obbevo.Ems.Configuration
{
    /// <summary>
    /// Contains the Campus module defaults
    /// </summary>
    public class CampusParameters
    {
        /// <summary>
        /// Single static instance behind every property, so all of them share whatever state it
        /// holds, and Refresh acts on this same instance.
        /// </summary>
        private static ParameterUtility _getter = new ParameterUtility();
        /// <summary>
        /// Takes no argument and hands the utility's own DatabaseObject back to its Refresh method,
        /// so the database used is whatever _getter already holds.
        /// </summary>
        public static void Refresh()
        {
            _getter.Refresh(_getter.DatabaseObject);
        }

        /// <summary>
        /// Default Room Address Type Setting
        /// </summary>
        public static RoomDisplay DefaultRoomDisplay
        {
            get
            {
                // Campus-wide room display, with the EMS-wide setting passed as its second
                // argument. Its result is in turn the second argument of AcademicBookRoomDisplay
                // and RoomDropDownDisplay, so every read of those two also runs this getter and
                // the EMS-wide one.
                return (RoomDisplay)_getter.GetNumber("CampusDefaultRoomDisplay", Utilities.GetInt(EmsParameters.DefaultRoomDisplay));
            }
        }

        public static RoomDisplay AcademicBookRoomDisplay
        {
            get
            {
                // The stored number is cast straight to RoomDisplay. C# enum casts do not check
                // range, so a number with no matching member gives an unnamed RoomDisplay value
                // rather than an error.
                return (RoomDisplay)_getter.GetNumber("AcademicBookRoomDisplay", Utilities.GetInt(DefaultRoomDisplay));
            }
        }

        public static RoomDisplay RoomDropDownDisplay
        {
            get
            {
                // Same chain as AcademicBookRoomDisplay but under its own key, so the drop-down
                // and the Academic Book can be set apart while sharing one base.
                return (RoomDisplay)_getter.GetNumber("CampusRoomDropDownDisplay", Utilities.GetInt(DefaultRoomDisplay));
            }
        }

        /// <summary>
        /// Default Building Display Type Setting
        /// </summary>
        public static BuildingDisplay DefaultBuildingDisplay
        {
            get
            {
                // Building counterpart of DefaultRoomDisplay: the EMS-wide building setting is
                // passed in, and this result is passed into AcademicBookBuildingDisplay and
                // BuildingDropDownDisplay.
                return (BuildingDisplay)_getter.GetNumber("CampusDefaultBuildingDisplay", Utilities.GetInt(EmsParameters.DefaultBuildingDisplay));
            }
        }

        public static BuildingDisplay AcademicBookBuildingDisplay
        {
            get
            {
                return (BuildingDisplay)_getter.GetNumber("AcademicBookBuildingDisplay", Utilities.GetInt(DefaultBuildingDisplay));
            }
        }

        public static BuildingDisplay BuildingDropDownDisplay
        {
            get
            {
                return (BuildingDisplay)_getter.GetNumber("CampusBuildingDropDownDisplay", Utilities.GetInt(DefaultBuildingDisplay));
            }
        }

        public static TermDisplay DefaultTermDisplay
        {
            get
            {
                // Term display has no EMS-wide setting passed in; its chain starts at the fixed
                // TermDisplay.Description, and TermDropDownDisplay builds on this result. Subject
                // and academic unit follow the same two-step pattern.
                return (TermDisplay)_getter.GetNumber("CampusDefaultTermDisplay", Utilities.GetInt(
                        (TermDisplay.Description)));
            }
        }

        public static TermDisplay TermDropDownDisplay
        {
            get
            {
                return (TermDisplay)_getter.GetNumber("CampusTermDropDownDisplay", Utilities.GetInt(DefaultTermDisplay));
            }
        }

        public static System.ComponentModel.ListSortDirection TermDropDownSortDirection
        {
            get
            {
                // The term drop-down direction is not tied to TermDropDownDisplay and always
                // passes Ascending, as do the subject and academic unit directions below.
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusTermDropDownSortDirection",
                    Utilities.GetInt(System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        public static SubjectDisplay DefaultSubjectDisplay
        {
            get
            {
                return (SubjectDisplay)_getter.GetNumber("CampusDefaultSubjectDisplay", Utilities.GetInt((
                            SubjectDisplay.Description)));
            }
        }

        public static SubjectDisplay SubjectDropDownDisplay
        {
            get
            {
                return (SubjectDisplay)_getter.GetNumber("CampusSubjectDropDownDisplay", Utilities.GetInt(DefaultSubjectDisplay));
            }
        }

        public static System.ComponentModel.ListSortDirection SubjectDropDownSortDirection
        {
            get
            {
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusSubjectDropDownSortDirection",
                    Utilities.GetInt(System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        public static AcademicUnitDisplay DefaultAcademicUnitDisplay
        {
            get
            {
                return (AcademicUnitDisplay)_getter.GetNumber("CampusDefaultAcademicUnitDisplay", Utilities.GetInt((
                          AcademicUnitDisplay.Description)));
            }
        }

        public static AcademicUnitDisplay AcademicUnitDropDownDisplay
        {
            get
            {
                return (AcademicUnitDisplay)_getter.GetNumber("CampusAcademicUnitDropDownDisplay", Utilities.GetInt(DefaultAcademicUnitDisplay));
            }
        }

        public static System.ComponentModel.ListSortDirection AcademicUnitDropDownSortDirection
        {
            get
            {
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusAcademicUnitDropDownSortDirection",
                    Utilities.GetInt(System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        public static string DefaultRoomSortProperty
        {
            get
            {
                // The second argument depends on the current room display: when DefaultRoomDisplay
                // is Code it is "Code", and for any other value it is "Description". Both branches
                // read the same key.
                if (DefaultRoomDisplay == RoomDisplay.Code)
                    return _getter.GetString("CampusDefaultRoomSortProperty", "Code");
                else
                    return _getter.GetString("CampusDefaultRoomSortProperty", "Description");
            }
        }

        public static string AcademicBookRoomSortProperty
        {
            get
            {
                // Starts at "Code" and switches only for Description, the reverse of
                // DefaultRoomSortProperty. A RoomDisplay value other than Code and Description,
                // such as an unnamed cast number, therefore gives "Code" here but "Description"
                // there.
                string Enum = "Code";

                if (AcademicBookRoomDisplay == RoomDisplay.Description)
                {
                    Enum = "Description";
                }

                return _getter.GetString("AcademicBookRoomSortProperty", Enum);
            }
        }

        public static string DefaultBuildingSortProperty
        {
            get
            {
                // Same Code-or-Description choice as DefaultRoomSortProperty, made from
                // DefaultBuildingDisplay.
                if (DefaultBuildingDisplay == BuildingDisplay.Code)
                    return _getter.GetString("CampusDefaultBuildingSortProperty", "Code");
                else
                    return _getter.GetString("CampusDefaultBuildingSortProperty", "Description");
            }
        }

        public static string AcademicBookBuildingSortProperty
        {
            get
            {
                // Same reversed choice as AcademicBookRoomSortProperty: anything but
                // BuildingDisplay.Description starts from "Code".
                string Enum = "Code";

                if (AcademicBookBuildingDisplay == BuildingDisplay.Description)
                {
                    Enum = "Description";
                }

                return _getter.GetString("AcademicBookBuildingSortProperty", Enum);
            }
        }

        public static System.ComponentModel.ListSortDirection DefaultRoomSortDirection
        {
            get
            {
                // Base room direction, passing Ascending. AcademicBookRoomSortDirection and
                // RoomDropDownSortDirection pass this result as their own second argument, so each
                // of their reads also runs this lookup.
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusDefaultRoomSortDirection",
                    Utilities.GetInt(System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        public static System.ComponentModel.ListSortDirection AcademicBookRoomSortDirection
        {
            get
            {
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("AcademicBookRoomSortDirection",
                    Utilities.GetInt(DefaultRoomSortDirection));
            }
        }

        public static System.ComponentModel.ListSortDirection RoomDropDownSortDirection
        {
            get
            {
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusRoomDropDownSortDirection",
                    Utilities.GetInt(DefaultRoomSortDirection));
            }
        }

        public static System.ComponentModel.ListSortDirection DefaultBuildingSortDirection
        {
            get
            {
                // Building directions mirror the room ones: this base passes Ascending, and the
                // Academic Book and drop-down directions below pass its result.
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusDefaultBuildingSortDirection",
                    Utilities.GetInt(System.ComponentModel.ListSortDirection.Ascending));
            }
        }

        public static System.ComponentModel.ListSortDirection AcademicBookBuildingSortDirection
        {
            get
            {
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("AcademicBookBuildingSortDirection",
                    Utilities.GetInt(DefaultBuildingSortDirection));
            }
        }

        public static System.ComponentModel.ListSortDirection BuildingDropDownSortDirection
        {
            get
            {
                return (System.ComponentModel.ListSortDirection)_getter.GetNumber("CampusBuildingDropDownSortDirection",
                    Utilities.GetInt(DefaultBuildingSortDirection));
            }
        }

        /// <summary>
        /// Default Display Text for choices
        /// </summary>
        public static AcademicBookDisplayText AcademicBookDisplayText
        {
            get
            {
                // The stored number is cast to AcademicBookDisplayText without a range check, with
                // CourseName passed as the second argument.
                return (AcademicBookDisplayText)_getter.GetNumber("AcademicBookDisplayText", Utilities.GetInt((
                        AcademicBookDisplayText.CourseName)));
            }
        }

        /// <summary>
        /// Earliest start hour on Academic Book
        /// </summary>
        public static int AcademicBookStartHour
        {
            // Returned as is with 7 as the second argument, so any bound on the hour is left to
            // the code that reads it.
            get { return _getter.GetNumber("AcademicBookStartHour", 7); }
        }

        public static bool AcademicBookTipUnpublishedShowDate
        {
            // Each of the five tip flags reads its own key and passes true, so each one can be
            // switched off on its own.
            get { return _getter.GetBool("AcademicBookTipUnpublishedShowDate", true); }
        }

        public static bool AcademicBookTipUnpublishedShowInstructor
        {
            get { return _getter.GetBool("AcademicBookTipUnpublishedShowInstructor", true); }
        }

        public static bool AcademicBookTipUnpublishedShowRoom
        {
            get { return _getter.GetBool("AcademicBookTipUnpublishedShowRoom", true); }
        }

        public static bool AcademicBookTipUnpublishedShowSetup
        {
            get { return _getter.GetBool("AcademicBookTipUnpublishedShowSetup", true); }
        }

        public static bool AcademicBookTipUnpublishedShowTime
        {
            get { return _getter.GetBool("AcademicBookTipUnpublishedShowTime", true); }
        }

        /// <summary>
        /// Number of rows to render
        /// </summary>
        public static int VirtualCampusBrowserRowCount
        {
            // Integer row count with 100 as the second argument; zero or negative values pass
            // through unchanged.
            get { return _getter.GetNumber("VirtualCampusBrowserRowCount", 100); }
        }
        /// <summary>
        /// Default Seat Fill Percentage
        /// </summary>
        public static double CampusDefaultSeatFillPercentage
        {
            // Int properties in this class return GetNumber's result directly, so the value here
            // is a whole number widened to double; a percentage such as 87.5 cannot come back
            // through this getter.
            get { return _getter.GetNumber("CampusDefaultSeatFillPercentage", 100); }
        }

        /// <summary>
        /// Campus -- Hide Crosslist Grid When Empty
        /// </summary>
        public static bool HideCrossListGridWhenEmpty
        {
            get { return _getter.GetBool("CampusHideCrossListGridWhenEmpty", false); }
        }

        /// <summary>
        /// Color used for Academic Book Course Name/Number Row
        /// </summary>
        public static int CampusAcademicBookCourseColor
        {
            // The color is a signed integer passed straight through; it is not turned into a color
            // object here.
            get { return _getter.GetNumber("CampusAcademicBookCourseColor", -16711681); }
        }

        /// <summary>
        /// Color used to highlight the selected row in academic book
        /// </summary>
        public static int CampusSelectedRowHighlightColor
        {
            get { return _getter.GetNumber("CampusSelectedRowHighlightColor", -5260255); }
        }

        public static bool CampusShowHelpText
        {
            // Read on every access like the other flags, with true as the second argument.
            get { return _getter.GetBool("CampusShowHelpText", true); }
        }
    }
}
