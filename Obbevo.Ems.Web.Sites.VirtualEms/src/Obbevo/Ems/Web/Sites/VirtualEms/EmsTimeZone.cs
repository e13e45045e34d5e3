/*
 * Loads one time zone's settings for a given date from ReservationsDatabase.PamGetTimezone and
 * exposes them through read-only properties. All the work happens in the constructor, which reads
 * the first returned row. Daylight values are filled only when DaylightSavings is 1, and
 * DaylightBiasFromStandard is Bias minus the daylight bias.
 */
using System;
using Obbevo.Ems.Web.Sites.VirtualEms.Reservations;
using Obbevo.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
	public class EmsTimeZone
	{
		#region vars

		private string   _timezoneName;
		private string   _timezoneId = string.Empty;
		private int      _bias;
		private DateTime _standardStart;
		private int      _standardBias;
		private bool     _observesDaylight;
		private DateTime _daylightStart;
		private int      _daylightBias;
		private int      _daylightBiasFromStandard;

		#endregion

		#region public routines

		/// <summary>
		/// Expects the query to return at least one row; Rows[0] throws when it returns none.
		/// </summary>
		public EmsTimeZone(DateTime startDate, int timezoneId) {

			var dr = ReservationsDatabase.PamGetTimezone(timezoneId, startDate, false).Rows[0];

			this._timezoneName = dr["TimeZoneName"].ToString();
			this._timezoneId   = dr["TimeZoneId"].ToString();
			// When TimezoneMinutes is null, DaylightMinutes gives the bias; StandardStart falls
			// back to DaylightStart in the same way.
			this._bias	= Utilities.GetInt(dr["TimezoneMinutes"] == DBNull.Value ? dr["DaylightMinutes"] : dr["TimezoneMinutes"]);
			this._standardStart = Utilities.GetDate(dr["TimeZoneStart"] == DBNull.Value ? dr["DaylightStart"] : dr["TimeZoneStart"]);

			this._observesDaylight = Utilities.GetInt(dr["DaylightSavings"]) == 1;

			this._daylightStart = this._observesDaylight ? Utilities.GetDate(dr["DaylightStart"]) : DateTime.MinValue;
			this._daylightBias = this._observesDaylight ? Utilities.GetInt(dr["DaylightMinutes"]) : 0;
			// Zero when daylight is not observed; e.g. bias 300 and
			// daylight 240 give 60.
			this._daylightBiasFromStandard = this._observesDaylight ? _bias - _daylightBias : 0;
		}

		#endregion

		#region properties
		public string TimeZoneId {
			get { return _timezoneId; }
		}
		public string TimezoneName {
			get { return _timezoneName; }
		}
		public int    Bias {
			get { return _bias; }
		}
		public DateTime StandardStart {
			get { return _standardStart; }
		}
		public int StandardBias {
			get { return _standardBias; }
		}
		public bool ObservesDaylight {
			get { return _observesDaylight; }
		}
		public DateTime DaylightStart {
			get { return _daylightStart; }
		}
		public int DaylighBias {
			get { return _daylightBias; }
		}
		public int DaylightBiasFromStandard {
			get { return _daylightBiasFromStandard; }
		}
		#endregion
	}
}
