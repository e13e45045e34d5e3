using System;
using System.Collections;
using System.Configuration;
using Obbevo.Security;
using Obbevo.Core;
using System.Data;
using System.Threading;
using Obbevo.Data;
using Obbevo.Core.Configuration;
using Obbevo.Configuration;
using Obbevo.Ems.Configuration;
using System.Data.Common;
using System.ComponentModel;


namespace Obbevo.Ems.Personalization
{
	#region CampusPersonalizer
	/// <summary>
	/// Read-only access to the current user's display, sort and tooltip preferences. Each value
	/// comes from the user's saved options and falls back to the matching CampusParameters value
	/// when no option is saved under that key.
	/// </summary>
	public sealed class CampusPersonalizer
	{
		private CampusPersonalizer()
		{
		}

		#region Referesh

		/// <summary>
		/// Reloads the cached options from EmsPersonalizationDb so that values saved elsewhere take
		/// effect. Call it after writing options outside PersonalizationUtility.
		/// </summary>
		public static void Refresh()
		{
			_getter.Refresh(_getter.DatabaseObject);
		}
		#endregion

		#region default room display

		/// <summary>
		/// One shared instance serves all users. The options table it reads belongs to the identity
		/// on the current thread, so results depend on which principal is running.
		/// </summary>
		static PersonalizationUtility _getter = new PersonalizationUtility();
		public static RoomDisplay DefaultRoomDisplay
		{
			get{
				// The stored number is cast straight to the enum with no range check. An unknown
				// number gives an undefined RoomDisplay value, not an exception.
				return (RoomDisplay)_getter.GetNumber("CampusDefaultRoomDisplay", Utilities.GetInt(CampusParameters.DefaultRoomDisplay));
			}
		}
		#endregion defualt room display

		#region DefaultBuildingDisplay
		public static BuildingDisplay DefaultBuildingDisplay
		{
			get { return (BuildingDisplay)_getter.GetNumber("CampusDefaultBuildingDisplay", Utilities.GetInt(CampusParameters.DefaultBuildingDisplay));}
		}
		#endregion

		#region AcademicBookRoomDisplay
		public static RoomDisplay AcademicBookRoomDisplay
		{
			get { return (RoomDisplay)_getter.GetNumber("AcademicBookRoomDisplay", Utilities.GetInt(CampusParameters.AcademicBookRoomDisplay));}
		}
		#endregion

		#region AcademicBookRoomSort
		public static string AcademicBookRoomSortProperty
		{
			get { return _getter.GetString("AcademicBookRoomSortProperty", CampusParameters.AcademicBookRoomSortProperty);}
		}
		public static ListSortDirection AcademicBookRoomSortDirection
		{
			// The key spelling "AcademiceBook..." must match the name stored in the database.
			// Correcting it here alone would stop saved values being found, and the default would
			// always be used.
			get { return (ListSortDirection)_getter.GetNumber("AcademiceBookRoomSortDirection", Utilities.GetInt(CampusParameters.AcademicBookRoomSortDirection)); }
		}
		#endregion

		#region AcademicBookBuildingDisplay
		public static BuildingDisplay AcademicBookBuildingDisplay
		{
			get { return (BuildingDisplay)_getter.GetNumber("AcademicBookBuildingDisplay", Utilities.GetInt(CampusParameters.AcademicBookBuildingDisplay)); }
		}
		#endregion

		#region AcademicBookBuildingSort
		public static string AcademicBookBuildingSortProperty
		{
			get { return _getter.GetString("AcademicBookBuildingSortProperty", CampusParameters.AcademicBookBuildingSortProperty); }
		}
		public static ListSortDirection AcademicBookBuildingSortDirection
		{
			get { return (ListSortDirection)_getter.GetNumber("AcademicBookBuildingSortDirection", Utilities.GetInt(CampusParameters.AcademicBookBuildingSortDirection)); }
		}
		#endregion

		#region BuildingDropDownDisplay
		public static BuildingDisplay BuildingDropDownDisplay
		{
			get { return (BuildingDisplay)_getter.GetNumber("CampusBuildingDropDownDisplay", Utilities.GetInt(CampusParameters.BuildingDropDownDisplay)); }
		}
		#endregion

		#region BuildingDropDownSort
		public static string BuildingDropDownSortProperty
		{
			// With no saved sort property, this falls back to the name of the current display enum
			// value, not a CampusParameters value. Changing the display preference therefore
			// changes the default sort column too.
			get { return _getter.GetString("CampusBuildingDropDownSortProperty", BuildingDropDownDisplay.ToString()); }
		}
		public static ListSortDirection BuildingDropDownSortDirection
		{
			get { return (ListSortDirection)_getter.GetNumber("CampusBuildingDropDownSortDirection", Utilities.GetInt(CampusParameters.BuildingDropDownSortDirection)); }
		}
		#endregion

		#region RoomDropDownDisplay
		public static RoomDisplay RoomDropDownDisplay
		{
			get { return (RoomDisplay)_getter.GetNumber("CampusRoomDropDownDisplay", Utilities.GetInt(CampusParameters.RoomDropDownDisplay)); }
		}
		#endregion

		#region RoomDropDownSort

		public static string RoomDropDownSortProperty
		{
			// Same rule as the building sort: the default sort property is the RoomDisplay name,
			// so renaming an enum member changes the column used for sorting.
			get { return _getter.GetString("CampusRoomDropDownSortProperty", RoomDropDownDisplay.ToString()); }
		}
		public static ListSortDirection RoomDropDownSortDirection
		{
			get { return (ListSortDirection)_getter.GetNumber("CampusRoomDropDownSortDirection", Utilities.GetInt(CampusParameters.RoomDropDownSortDirection)); }
		}
		#endregion

		#region default term display
		public static TermDisplay DefaultTermDisplay
		{
			get{
				return (TermDisplay)_getter.GetNumber("CampusDefaultTermDisplay", Utilities.GetInt(CampusParameters.DefaultTermDisplay));
			}
		}
		#endregion

		#region termdropdowndisplay
		public static TermDisplay TermDropDownDisplay
		{
			get { return (TermDisplay)_getter.GetNumber("CampusTermDropDownDisplay", Utilities.GetInt(CampusParameters.TermDropDownDisplay)); }
		}
		#endregion

		#region termdropdownsort

		public static string TermDropDownSortProperty
		{
			// The default sort property is the TermDisplay member name.
			get { return _getter.GetString("CampusTermDropDownSortProperty", TermDropDownDisplay.ToString());}
		}
		public static ListSortDirection TermDropDownSortDirection
		{
			get { return (ListSortDirection)_getter.GetNumber("CampusTermDropDownSortDirection", Utilities.GetInt(CampusParameters.TermDropDownSortDirection)); }
		}
		#endregion

		#region default subject display
		public static SubjectDisplay DefaultSubjectDisplay
		{
			get{
				return (SubjectDisplay)_getter.GetNumber("CampusDefaultSubjectDisplay", Utilities.GetInt(CampusParameters.DefaultSubjectDisplay));
			}
		}
		#endregion

		#region subjectdropdowndisplay
		public static SubjectDisplay SubjectDropDownDisplay
		{
			get { return (SubjectDisplay)_getter.GetNumber("CampusSubjectDropDownDisplay", Utilities.GetInt(CampusParameters.SubjectDropDownDisplay)); }
		}
		#endregion subjectdropdowndisplay

		#region SubjectDropDownSort

		public static string SubjectDropDownSortProperty
		{
			// The default sort property is the SubjectDisplay member name.
			get { return _getter.GetString("CampusSubjectDropDownSortProperty", SubjectDropDownDisplay.ToString());}
		}
		public static ListSortDirection SubjectDropDownSortDirection
		{
			get { return (ListSortDirection)_getter.GetNumber("CampusSubjectDropDownSortDirection", Utilities.GetInt(CampusParameters.SubjectDropDownSortDirection)); }
		}
		#endregion

		#region default sch unit display
		public static AcademicUnitDisplay DefaultAcademicUnitDisplay
		{
			get{
				return (AcademicUnitDisplay)_getter.GetNumber("CampusDefaultAcademicUnitDisplay", Utilities.GetInt(CampusParameters.DefaultAcademicUnitDisplay));
			}
		}
		#endregion

		#region SchUnitDropDownDisplay
		public static AcademicUnitDisplay AcademicUnitDropDownDisplay
		{
			get { return (AcademicUnitDisplay)_getter.GetNumber("CampusAcademicUnitDropDownDisplay", Utilities.GetInt(CampusParameters.AcademicUnitDropDownDisplay)); }
		}
		#endregion

		#region SchUnitDropDownSort

		public static string AcademicUnitDropDownSortProperty
		{
			get { 
				// The default sort property is the AcademicUnitDisplay member name.
				return _getter.GetString("CampusAcademicUnitDropDownSortProperty", AcademicUnitDropDownDisplay.ToString());
			}
		}
		public static ListSortDirection AcademicUnitDropDownSortDirection
		{
			get
			{
				return (ListSortDirection)_getter.GetNumber("CampusAcademicUnitDropDownSortDirection", Utilities.GetInt(CampusParameters.AcademicUnitDropDownSortDirection));
			}
		}
		#endregion

		#region AcademicBookDisplayText 
		public static AcademicBookDisplayText AcademicBookDisplayText  
		{
			get { return (AcademicBookDisplayText)_getter.GetNumber("AcademicBookDisplayText", Utilities.GetInt(CampusParameters.AcademicBookDisplayText));}
		}
		#endregion

		#region AcademicBookStartHour
		public static int AcademicBookStartHour
		{
			// Returned as stored, with no range check against a 0 to 23 hour.
			get {return _getter.GetNumber("AcademicBookStartHour", CampusParameters.AcademicBookStartHour);}
		}
		#endregion

		#region AcademicBookToolTipUnPublished

		public static bool AcademicBookTipUnpublishedShowDate
		{
			get {return _getter.GetBool("AcademicBookTipUnpublishedShowDate", CampusParameters.AcademicBookTipUnpublishedShowDate);}
		}

		public static bool AcademicBookTipUnpublishedShowInstructor
		{
			get {return _getter.GetBool("AcademicBookTipUnpublishedShowInstructor", CampusParameters.AcademicBookTipUnpublishedShowInstructor);}
		}
		public static bool AcademicBookTipUnpublishedShowRoom
		{
			get {return _getter.GetBool("AcademicBookTipUnpublishedShowRoom", CampusParameters.AcademicBookTipUnpublishedShowRoom);}
		}
		public static bool AcademicBookTipUnpublishedShowSetup
		{
			get {return _getter.GetBool("AcademicBookTipUnpublishedShowSetup", CampusParameters.AcademicBookTipUnpublishedShowSetup);}
		}
		public static bool AcademicBookTipUnpublishedShowTime
		{
			get {return _getter.GetBool("AcademicBookTipUnpublishedShowTime", CampusParameters.AcademicBookTipUnpublishedShowTime);}
		}
		#endregion

		#region CampsBrowserRowCount

		public static int CampusBrowserRowCount
		{
			// The key carries a "Virtual" prefix that the property name lacks. Keep the key as it
			// is, because it matches saved data.
			get{return _getter.GetNumber("VirtualCampusBrowserRowCount", CampusParameters.VirtualCampusBrowserRowCount);}
		}		
		#endregion
		#region CampusAcBkColors
		public static int CampusAcademicBookCourseColor
		{
			get {return _getter.GetNumber("CampusAcademicBookCourseColor", CampusParameters.CampusAcademicBookCourseColor);}
		}

		#endregion
		#region CampusShowHelpText
		
		public static bool CampusShowHelpText
		{
			get {return _getter.GetBool("CampusShowHelpText", CampusParameters.CampusShowHelpText);}
		}
		#endregion
	}
	#endregion


	#region EmsPersonalizationDb
	/// <summary>
	/// Configuration source that loads personalization options for the user on the current thread.
	/// </summary>
	class EmsPersonalizationDb : Obbevo.Configuration.IConfigurationDb
	{
		#region constants
		private const string spGetPersonalizationOptions = "vcamp_Common_GetPersonalizationOptions";
		#endregion
		#region properties
		private Obbevo.Security.BaseIdentity user
		{
			// Throws InvalidCastException if the thread principal is not a ObbevoPrincipal. It
			// gives null if the identity is not a BaseIdentity, and then UserId throws.
			get { return ((ObbevoPrincipal)Thread.CurrentPrincipal).Identity as Obbevo.Security.BaseIdentity; }
		}
		#endregion
		#region methods
		/// <summary>
		/// The caller owns the returned reader and must close it, since it keeps the connection
		/// open.
		/// </summary>
		public IDataReader GetParameters()
		{
			Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
			DbCommand command = db.GetStoredProcCommand(spGetPersonalizationOptions);
			db.AddInParameter(command, "UserId", DbType.Int32, user.UserId);
			return db.ExecuteReader(command);
		}

		/// <summary>
		/// Per-profile loading is not available. Only the current user's options can be read.
		/// </summary>
		public IDataReader GetParameters(int profileId)
		{
			throw new NotSupportedException();
		}
		#endregion

	}
	#endregion

	
	#region PersonalizationUtility
	public class PersonalizationUtility :BaseParameters
	{
		#region properties
		/// <summary>
		/// The table belongs to the current user's identity, so each thread sees its own user's
		/// options.
		/// </summary>
		public override Hashtable ParametersTable
		{
			get{
				return this.user.PersonalizationOptions;
			}
		}

		/// <summary>
		/// A new instance is created on every access. It holds no state, so nothing is shared
		/// between calls.
		/// </summary>
		public override IConfigurationDb DatabaseObject
		{
			get{
				return new EmsPersonalizationDb();
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Writes one option, then updates only that key in memory. The key must match the name the
		/// getters read, for example "CampusDefaultRoomDisplay".
		/// </summary>
		public void SavePersonzalizationOption(string key, string optionValue)
		{
			Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
			DbCommand command = db.GetStoredProcCommand("vcamp_Save_UserOption");
			db.AddInParameter(command, "OptionName", DbType.String, key);
			db.AddInParameter(command, "OptionValue", DbType.String, optionValue);
			db.AddInParameter(command, "UserId", DbType.Int32, this.user.UserId);

			db.ExecuteNonQuery(command);

			// This runs only after the write succeeds. If ExecuteNonQuery throws, the cache keeps
			// the old value.
			this.ReplaceSingle(key,optionValue);
		}

		/// <summary>
		/// Saves a block of options together with a password change in one procedure call. The
		/// result reports only the password outcome.
		/// </summary>
		public bool SavePersonzalizationOptions(string optionsXml, string oldPassword, string newPassword)
		{
			Database db = DatabaseFactory.CreateDatabase(Defaults.ConnectionName);
			DbCommand command = db.GetStoredProcCommand("vcamp_Save_UserOptions");
			db.AddInParameter(command, "OptionsXml", DbType.String, optionsXml);
			// Both passwords are encrypted before they are sent. The stored procedure compares the
			// encrypted forms.
			db.AddInParameter(command, "oldPassword", DbType.String, Utilities.CleanStringParameter(PasswordHelper.Encrypt(oldPassword)));
			db.AddInParameter(command, "newPassword", DbType.String, Utilities.CleanStringParameter(PasswordHelper.Encrypt(newPassword)));
			db.AddInParameter(command, "UserId", DbType.Int32, user.UserId);
			db.AddInParameter(command, "AuditName", DbType.String, user.AuditName);
            // The procedure sets this output flag. It is read only after the command has executed.
            db.AddOutParameter(command, "PasswordUpdateSuccessful", DbType.Boolean, 1);

   			db.ExecuteNonQuery(command);
			// The whole table is reloaded rather than patched, because many keys may have changed
			// through the XML.
			this.Refresh(DatabaseObject);

			// A false result does not mean the options failed to save. Options and the password
			// outcome are reported separately.
			return Utilities.GetBool(db.GetParameterValue(command, "PasswordUpdateSuccessful"));
        }
		#endregion

		#region properties
		private BaseIdentity user
		{
			get { return ((ObbevoPrincipal)Thread.CurrentPrincipal).Identity as BaseIdentity; }
		}
		#endregion

	}
	#endregion
}
