/*
 * Holds a reservation process template's settings and works out the dates between which bookings
 * may be made. One Load overload sets only the template id and the add-group and add-contact
 * flags. The other copies the first row of a template table into properties and private
 * booking-window fields. Both then merge a key/value parameter table into a shared hashtable,
 * which the typed GetParameter overloads read with a fallback default. LastAllowedBookingDate and
 * FirstAllowedBookingDate combine the booking-window fields with the weekend-exclusion parameter,
 * so their results depend on the row-based Load having run.
 */
#region Namespaces

using System;
using System.Collections;
using System.Data;
using System.Globalization;
using Obbevo.Core;
using Obbevo.Ems.Configuration;

#endregion

namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
	[Serializable]
	public class MakeReservationProcessTemplate : WebTemplate
	{
		#region Fields

		/// <summary>
		/// When _useMaxDays is set, the last bookable date is counted forward from today by
		/// _allowBookingsBeforeXDays; otherwise the fixed _allowBookingsBeforeThisDate is used.
		/// </summary>
		private bool _useMaxDays;
		private int _allowBookingsBeforeXDays;
		private DateTime _allowBookingsBeforeThisDate;

		private readonly object _lock = new object();

		/// <summary>
		/// With _useMinDays off, the first bookable moment is _allowBookingsAfterThisDate; with it
		/// on, _useMinCutoff chooses between a daily cutoff time plus a day count and a count of
		/// hours from now.
		/// </summary>
		private bool _useMinDays;
		private bool _useMinCutoff;
		private int _allowBookingsAfterThisManyHoursFromNow;
		private DateTime _allowBookingsAfterThisDate;
		private DateTime _allowBookingsAfterCutoffTime;
		private int _allowBookingsAfterCutoffDays;

		/// <summary>
		/// MinValue marks the last allowed date as not yet computed; LastAllowedBookingDate fills
		/// it in and then returns the stored value.
		/// </summary>
		private DateTime _lastAllowedBookingDate = DateTime.MinValue;

		#endregion

		/// <summary>
		/// Parameters keyed by column 0 of each parameter table, using a culture-based comparer and
		/// an initial capacity of 211; only LoadParameters writes to it.
		/// </summary>
		private readonly Hashtable _parameters = new Hashtable(211, new HashTableComparer(CultureInfo.CurrentCulture));

		public MakeReservationProcessTemplate()
		{

		}

		/// <summary>
		/// No row is read here, so every booking-window field keeps its default (false, zero or
		/// MinValue), and LastAllowedBookingDate then returns MinValue.
		/// </summary>
		public void Load(int processTemplateId, DataTable parameters
			, bool allowAddGroups, bool allowAddContacts)
		{
			SetTemplateId(processTemplateId);
			AllowAddContacts = allowAddContacts;
			AllowAddGroups = allowAddGroups;

            LoadParameters(parameters);
        }

		/// <summary>
		/// Only Rows[0] is read, so templateTable needs at least one row and any further rows are
		/// ignored; reading a missing column throws, which is why optional columns are checked with
		/// Columns.Contains first.
		/// </summary>
		public void Load(DataTable templateTable, DataTable parameters)
		{
			DataRow myRow = templateTable.Rows[0];
			base.Load(myRow);
			RequestStatusId = Utilities.GetInt(myRow["RequestStatusId"]);
			ReserveStatusId = Utilities.GetInt(myRow["ReserveStatusId"]);
			ConflictStatusId = Utilities.GetInt(myRow["ConflictStatusId"]);
			CancelStatusId = Utilities.GetInt(myRow["CancelStatusId"]);

			// A null value leaves the flag as an earlier call set it instead of resetting it.
			if (myRow["AllowAddGroups"] != DBNull.Value)
			{
				AllowAddGroups = Utilities.GetBool(myRow["AllowAddGroups"]);
			}

			if (myRow["AllowAddContacts"] != DBNull.Value)
			{
				AllowAddContacts = Utilities.GetBool(myRow["AllowAddContacts"]);
			}
			if (templateTable.Columns.Contains("CanSetDefaultContact") && myRow["CanSetDefaultContact"] != DBNull.Value)
			{
				CanSetDefaultContact = Utilities.GetBool(myRow["CanSetDefaultContact"]);
			}
			
			AllowInvitations = Utilities.GetBool(myRow["AllowInvitations"]);

			MaxNumberOfBookingsAllowedOnReservation = Utilities.GetInt(myRow["MaxBookings"]);

			
			_useMaxDays = Utilities.GetBool(myRow["UseMaxDays"]);
			_allowBookingsBeforeXDays = Utilities.GetInt(myRow["MaxDays"]);
			_allowBookingsBeforeThisDate = Utilities.GetDate(myRow["MaxDate"]);

			_useMinDays = Utilities.GetBool(myRow["UseMinDays"]);
			_allowBookingsAfterThisManyHoursFromNow = Utilities.GetInt(myRow["MinCutOffHours"]);
			_allowBookingsAfterThisDate = Utilities.GetDate(myRow["MinDate"]);
			_useMinCutoff = Utilities.GetBool(myRow["MinUseCutoff"]);
			_allowBookingsAfterCutoffTime = Utilities.GetDate(myRow["MinCutoffTime"]);
			_allowBookingsAfterCutoffDays = Utilities.GetInt(myRow["MinCutoffDays"]);

			DefaultEventTypeId = Utilities.GetInt(myRow["EventTypeId"]);
			DefaultEventName = myRow["EventName"].ToString();
			DefaultBuildingId = Utilities.GetInt(myRow["BuildingId"]);
			if (templateTable.Columns.Contains("RequestStatus"))
			{
				RequestStatus = myRow["RequestStatus"].ToString();
			}
			if (templateTable.Columns.Contains("ReserveStatus"))
			{
				ReserveStatus = myRow["ReserveStatus"].ToString();
			}

			// DBNull becomes MinValue, which DefaultStartAsString and DefaultEndAsString render as
			// an empty string.
			if (myRow["StartTime"] == DBNull.Value)
			{
				DefaultStartTime = DateTime.MinValue;
			}
			else
			{
				DefaultStartTime = Utilities.GetDate(myRow["StartTime"]);
			}

			if (myRow["EndTime"] == DBNull.Value)
			{
				DefaultEndTime = DateTime.MinValue;
			}
			else
			{
				DefaultEndTime =
					Utilities.GetDate(myRow["EndTime"]);
			}

			TemplateMode = (ProcessTemplateModes)Utilities.GetInt(myRow["Mode"]);
			DefaultTimezoneId = Utilities.GetInt(myRow["TimeZoneId"]);

            // Merges into the existing table, so parameters from an earlier load remain unless
            // this table repeats their keys.
            LoadParameters(parameters);

			IsVideoConference = Utilities.GetBool(myRow["VideoConference"]);
			FeatureId = Utilities.GetInt(myRow["FeatureID"]);
			HostEventTypeId = Utilities.GetInt(myRow["HostEventTypeID"]);
			MenuText = myRow["MenuText"].ToString();
			NoEasyPass = Utilities.GetBool(myRow["NoEasyPass"]);

			TotalMinutesAllowedForReservation = Utilities.GetInt(myRow["MaxNumberMinutes"]);
			TermsAndConditions = myRow["TermsAndConditions"].ToString();

			DefaultSetupTypeId = Utilities.GetInt(myRow["DefaultSetupTypeId"]);

			if (myRow.Table.Columns.Contains("NumberOfAllowedBookingsPerDay"))
			{
				NumberOfAllowedBookingsPerDay = Utilities.GetInt(myRow["NumberOfAllowedBookingsPerDay"]);
				// These two columns are read without their own check, so a table that has
				// NumberOfAllowedBookingsPerDay must carry them too.
				NumberOfAllowedBookingsBeforeLastAllowedDate = Utilities.GetInt(myRow["NumberOfAllowedBookingsBeforeLastAllowedDate"]);
				CurrentNumberOfBookingsBeforeLastDate = Utilities.GetInt(myRow["CurrentNumberOfBookingsBeforeLastDate"]);
			}
		}

		public int CurrentNumberOfBookingsBeforeLastDate { get; private set; }

		public int NumberOfAllowedBookingsPerDay { get; private set; }

		public int NumberOfAllowedBookingsBeforeLastAllowedDate { get; private set; }

		public int DefaultSetupTypeId { get; private set; }

		public string TermsAndConditions { get; private set; }

		public bool NoEasyPass { get; private set; }

		public string MenuText { get; private set; }

		public int TotalMinutesAllowedForReservation { get; private set; }

		public ProcessTemplateModes TemplateMode { get; private set; }

		public int HostEventTypeId { get; private set; }

		public int FeatureId { get; private set; }

		public bool IsVideoConference { get; set; }

		public int RequestStatusId { get; private set; }


		public int ReserveStatusId { get; private set; }


		public int ConflictStatusId { get; private set; }

		public int CancelStatusId { get; private set; }

		public string RequestStatus { get; private set; }

		public string ReserveStatus { get; private set; }

		public bool CanSetDefaultContact { get; private set; }
		public bool AllowAddGroups { get; private set; }
		public bool AllowAddContacts { get; private set; }
		public bool AllowInvitations { get; private set; }

		public int MaxNumberOfBookingsAllowedOnReservation { get; private set; }

        public bool UseMaxDays
        {
            get { return _useMaxDays; }
        }

        public int AllowBookingsBeforeXDays
        {
            get { return _allowBookingsBeforeXDays; }
        }

        public DateTime AllowBookingsBeforeThisDate
        {
            get { return _allowBookingsBeforeThisDate; }
        }

        public DateTime LastAllowedBookingDate
		{
			get
			{
				if(_lastAllowedBookingDate==DateTime.MinValue)
				{
					if(UseMaxDays)
					{
						// Weekend skipping applies only when the day count is below this
						// threshold; at or above it, plain calendar days are added.
						int howManyDaysToExcludeWeekendsStartsToCalculateEveryDay=EmsParameters.AllowBookingWithinPerformanceThreshold;
						if(GetParameter("VEMS_DatesExcludeWeekends", EmsParameters.DatesExcludeWeekends) && (AllowBookingsBeforeXDays<howManyDaysToExcludeWeekendsStartsToCalculateEveryDay))
						{
							// Each step moves to the next weekday: Friday jumps to Monday (+3),
							// Saturday to Monday (+2) and any other day +1. For example, on a
							// Thursday with 2 days, Thursday goes to Friday and Friday to Monday,
							// so the result is Monday.
							DateTime runningDate=DateTime.Today;
							for (int i = 0; i < AllowBookingsBeforeXDays; i++)
							{
								switch(runningDate.DayOfWeek)
								{
									case DayOfWeek.Friday:
										runningDate = runningDate.AddDays(3);
										break;
									case DayOfWeek.Saturday:
										runningDate = runningDate.AddDays(2);
										break;
									default:
										runningDate = runningDate.AddDays(1);
										break;
								}
							}
							// Stored so that later reads skip the loop; the calendar-day branch
							// below returns without storing and is recomputed on every read.
							_lastAllowedBookingDate = runningDate;

						}
						else
						{
							//this is the old way
							return DateTime.Today.AddDays(AllowBookingsBeforeXDays);
						}
					}
					else
					{
						_lastAllowedBookingDate = AllowBookingsBeforeThisDate;
					}
				}

				return _lastAllowedBookingDate;
			}
		}

		public DateTime FirstAllowedBookingDate
		{
			get
			{
				bool checkForWeekends=GetParameter("VEMS_DatesExcludeWeekends", EmsParameters.DatesExcludeWeekends);
				if(UseMinDays)
				{
					
					if(UseMinCutoff)
					{
						DateTime cutoffTimeStamp = new DateTime(DateTime.Today.Year
							, DateTime.Today.Month, DateTime.Today.Day
							, AllowBookingsAfterCutoffTime.Hour, AllowBookingsAfterCutoffTime.Minute, 0);

						int addDay;

						// Once past the cutoff, one extra day is counted. Example: with a 15:00
						// cutoff, one cutoff day and a current time of Friday 16:00, there are two
						// steps, Friday to Monday and then Monday to Tuesday, giving Tuesday at
						// midnight.
						if(DateTime.Now > cutoffTimeStamp)
						{
							addDay = 1;
						}
						else
						{
							addDay = 0;
						}
						if(checkForWeekends)
						{
							DateTime firstDate=DateTime.Today;
							for (int i = 0; i < AllowBookingsAfterCutoffDays+addDay; i++)
							{
								switch (firstDate.DayOfWeek)
								{
									case DayOfWeek.Friday:
										firstDate = firstDate.AddDays(3);
										break;
									case DayOfWeek.Saturday:
										firstDate = firstDate.AddDays(2);
										break;
									default:
										firstDate = firstDate.AddDays(1);
										break;

								}
							}

							return firstDate;


						}
						else
						{


							// Unlike the weekend branch, this keeps the current time of day
							// instead of starting from midnight.
							return DateTime.Now.AddDays(AllowBookingsAfterCutoffDays + addDay);
						}
						
					}
					else
					{
						if(checkForWeekends)
						{
							//I know we could just use the hours to add days, but for now, we are going to use the "step" method, just so we dont have
							//to worry about hour/wor days
							DateTime firstDate=DateTime.Now;
							// Any hour that lands on Saturday is pushed forward 48 hours and any
							// that lands on Sunday 24 hours, so weekend hours are not counted.
							// Example: Friday 23:30 with 2 hours goes to Saturday 00:30, then
							// Monday 00:30, then Monday 01:30.
							for (int i = 0; i < AllowBookingsAfterThisManyHoursFromNow; i++)
							{
								firstDate = firstDate.AddHours(1);
								switch(firstDate.DayOfWeek)
								{
									case DayOfWeek.Saturday:
										firstDate = firstDate.AddHours(48);										
										break;
									case DayOfWeek.Sunday:
										firstDate = firstDate.AddHours(24);
										break;
								}
							}

							return firstDate;
						}
						else
						{
							return DateTime.Now.AddHours(AllowBookingsAfterThisManyHoursFromNow);
						}
					}
				}
				else
				{
					return AllowBookingsAfterThisDate;
				}
			}
		}

		/// <summary>
		/// False only when min days are used with no cutoff and zero or negative hours; with
		/// UseMinDays off, a fixed first date applies, so it reports true.
		/// </summary>
		public bool HaveFirstBookingTimeRestrictions
		{
			get
			{
				if (UseMinDays)
				{
					if (UseMinCutoff)
					{
						return true;
					}
					//allow later check
					if (AllowBookingsAfterThisManyHoursFromNow > 0)
					{
						return true;
					}
					return false;
				}
				return true;
			}
		}

		public bool UseMinDays
		{
			get { return _useMinDays; }
		}

		public bool UseMinCutoff
		{
			get { return _useMinCutoff; }
		}

		public int AllowBookingsAfterThisManyHoursFromNow
		{
			get { return _allowBookingsAfterThisManyHoursFromNow; }
		}

		public DateTime AllowBookingsAfterThisDate
		{
			get { return _allowBookingsAfterThisDate; }
		}

		public DateTime AllowBookingsAfterCutoffTime
		{
			get { return _allowBookingsAfterCutoffTime; }
		}

		public int AllowBookingsAfterCutoffDays
		{
			get { return _allowBookingsAfterCutoffDays; }
		}

		public int DefaultEventTypeId { get; private set; }

		public string DefaultEventName { get; private set; }

		public int DefaultBuildingId { get; private set; }

		public DateTime DefaultStartTime { get; private set; }

		public string DefaultStartAsString
		{
			get
			{
				if (DefaultStartTime != DateTime.MinValue)
				{
					return DefaultStartTime.ToShortTimeString();
				}
				return string.Empty;
			}
		}

		public string DefaultEndAsString
		{
			get
			{
				if (DefaultEndTime != DateTime.MinValue)
				{
					return DefaultEndTime.ToShortTimeString();
				}
				return string.Empty;
			}
		}

		public DateTime DefaultEndTime { get; private set; }

		public int DefaultTimezoneId { get; private set; }

		#region Methods
		/// <summary>
		/// The default is returned only for a missing key; a stored DBNull comes back as an empty
		/// string.
		/// </summary>
		public string GetParameter(string key, string defaultValue)
		{

			if (!_parameters.ContainsKey(key))
			{
				return defaultValue;
			}

			return _parameters[key].ToString();

		}

		/// <summary>
		/// Conversion of the stored value is left to Utilities.GetInt; the default covers only a
		/// missing key.
		/// </summary>
		public int GetParameter(string key, int defaultValue)
		{
			if (!_parameters.ContainsKey(key))
			{
				return defaultValue;
			}

			return Utilities.GetInt(_parameters[key]);

		}

		public bool GetParameter(string key, bool defaultValue)
		{
			if (!_parameters.ContainsKey(key))
			{
				return defaultValue;
			}
	
			bool output;

			// bool.TryParse accepts true or false in any letter case. After that only "1" and "0"
			// are accepted, and any other text, including the empty string from DBNull, throws.
			if (bool.TryParse(_parameters[key].ToString(), out output))
			{
				return output;
			}

			switch(_parameters[key].ToString())
			{
				case "1":
					return true;
				case "0":
					return false;
				default:
					throw new Exception("Unrecognized boolean format for key: " + key + " value was " + _parameters[key].ToString());
			}
		}

        /// <summary>
        /// Column 0 is the key and column 1 the value. A repeated key, whether within this table or
        /// from an earlier load, overwrites the stored value, and no key is ever removed. Writes
        /// happen under _lock.
        /// </summary>
        public void LoadParameters(DataTable parameters)
        {
            lock (_lock)
            {
                foreach (DataRow cfg in parameters.Rows)
                {
                    if (!_parameters.ContainsKey(cfg[0]))
                    {
                        _parameters.Add(cfg[0], cfg[1]);
                    }
                    else
                    {
                        _parameters[cfg[0]] = cfg[1];
                    }
                }
            }
        }
		#endregion
	}
}
