using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Configuration.Provider;
using System.CodeDom.Compiler;
using Obbevo.Core.Configuration;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Collections.ObjectModel;

namespace Obbevo.Core {
    /// <summary>
    /// Base class for application exceptions that carry a display message, an error code
    /// and additional information
    /// </summary>
    [Serializable]
    public abstract class BaseApplicationException : Exception {
        /// <summary>
        /// Starts empty so callers can add entries without a null check.
        /// </summary>
        private NameValueCollection _additionalInformation = new NameValueCollection();
        private string _displayMessage;
        private string _errorCode;
        private bool _isExceptionLogged;

        /// <summary>
        /// Creates an instance of the exception
        /// </summary>
        protected BaseApplicationException() {
        }

        /// <summary>
        /// An exception for a base exception message
        /// </summary>
        /// <param name="message">The message to probably log</param>
        protected BaseApplicationException(string message) : base(message) {
        }

        /// <summary>
        /// An exception for an inner message and the message to log
        /// </summary>
        /// <param name="message">The message to probably log</param>
        /// <param name="inner">The original exception</param>
        protected BaseApplicationException(string message, Exception inner) : base(message, inner) {}

        /// <summary>
        /// An exception for a setup of a friendly message and a log message
        /// </summary>
        /// <param name="message">A message to probably log</param>
        /// <param name="displayMessage">A message to display</param>
        /// <param name="errorCode">An error code</param>
        protected BaseApplicationException(string message, string displayMessage, string errorCode) : base(message) {
            _displayMessage = displayMessage;
            _errorCode = errorCode;
        }

        /// <summary>
        /// An exception for an inner exception, a friendly message and a log message
        /// </summary>
        /// <param name="message">The message to probably log</param>
        /// <param name="inner">The original exception</param>
        /// <param name="displayMessage">A message to display</param>
        /// <param name="errorCode">An error code</param>
        protected BaseApplicationException(string message, Exception inner, string displayMessage, string errorCode) : base(message, inner) {
            _displayMessage = displayMessage;
            _errorCode = errorCode;
        }

        /// <summary>
        /// The internal constructor for "Serialized" data
        /// </summary>
        /// <param name="info">Serialized serialization information</param>
        /// <param name="context">Serialized streaming context</param>
        protected BaseApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) {
            if (info == null)
                throw new ArgumentNullException("info");

            // The keys read here must match those written in GetObjectData, or deserialization
            // throws for a missing value.
            _displayMessage = info.GetString("displayMessage");
            _errorCode = info.GetString("errorCode");
            // A serialized null collection comes back as null, so AdditionalInformation can be
            // null after deserialization even though new instances always start with an empty
            // collection.
            _additionalInformation = (NameValueCollection)info.GetValue("additionalInformation", typeof(NameValueCollection));
        }

        /// <summary>
        /// Required for the "Serialized" class
        /// </summary>
        /// <param name="info">Serialized serialization information</param>
        /// <param name="context">Serialized streaming context</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            if (info == null)
                throw new ArgumentNullException("info");

            // The base data is added last; the key names are shared with the serialization
            // constructor.
            info.AddValue("displayMessage", _displayMessage, typeof(string));
            info.AddValue("errorCode", _errorCode, typeof(string));
            info.AddValue("additionalInformation", _additionalInformation, typeof(NameValueCollection));
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// The message meant for display
        /// </summary>
        /// <value>The actual message that will be presented on the screen</value>
        public string DisplayMessage {
            get { return _displayMessage; }
        }

        /// <summary>
        /// The error code that represents the exception
        /// </summary>
        /// <value>The error code given when the exception was created</value>
        public string ErrorCode {
            get { return _errorCode; }
        }

        /// <summary>
        /// Determines if the exception has been logged or not
        /// </summary>
        /// <value>A boolean</value>
        public bool IsExceptionLogged {
            get { return _isExceptionLogged; }
            set { _isExceptionLogged = value; }
        }

        public NameValueCollection AdditionalInformation {
            get { return _additionalInformation; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// This attribute is meant to classify a given property or field as a user option used
    /// in the Reservations Application
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class IsUserOptionAttribute : Attribute {
        private bool _isUserOption;

        /// <summary>
        /// Creates an instance of <see cref="IsUserOptionAttribute" />
        /// </summary>
        /// <param name="isUserOption">A value indicating whether or not the given database option is a user
        /// option</param>
        public IsUserOptionAttribute(bool isUserOption) {
            _isUserOption = isUserOption;
        }

        /// <summary>
        /// A value indicating whether or not the given database option is a user option
        /// </summary>
        public bool IsUserOption {
            get { return _isUserOption; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// This attribute is meant to classify a given field as a Parameter used in the
    /// Reservations Application
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class IsParameterAttribute : Attribute {
        private bool _isParameter;

        public IsParameterAttribute(bool isParameter) {
            _isParameter = isParameter;
        }
        /// <summary>
        /// A value indicating whether or not the field is a parameter
        /// </summary>
        public bool IsParameter {
            get { return _isParameter; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// This attribute is meant to classify a given field as a database option that shows
    /// up in the intblRegistry table by default in the Reservations Application
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class IsIntblRegistryByDefaultAttribute : Attribute {
        private bool _isIntblRegistryByDefault;

        /// <summary>
        /// Creates an instance of <see cref="IsIntblRegistryByDefaultAttribute" />
        /// </summary>
        /// <param name="isIntblRegistryByDefault">A value indicating whether or not the given database option shows
        /// up in the intblRegistry table by default</param>
        public IsIntblRegistryByDefaultAttribute(bool isIntblRegistryByDefault) {
            _isIntblRegistryByDefault = isIntblRegistryByDefault;
        }

        /// <summary>
        /// A value indicating whether or not the given database option shows up in the
        /// intblRegistry table by default
        /// </summary>
        public bool IsIntblRegistryByDefault {
            get { return _isIntblRegistryByDefault; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// This attribute is meant to classify a given field as a database option that shows
    /// up in the intblUserOption table by default in the Reservations Application
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public sealed class IsIntblUserOptionByDefaultAttribute : Attribute {
        private bool _isIntblUserOptionByDefault;

        /// <summary>
        /// Creates an instance of <see cref="IsIntblUserOptionByDefaultAttribute" />
        /// </summary>
        /// <param name="isIntblUserOptionByDefault">A value indicating whether or not the given database option shows
        /// up in the intblUserOption table by default</param>
        public IsIntblUserOptionByDefaultAttribute(bool isIntblUserOptionByDefault) {
            _isIntblUserOptionByDefault = isIntblUserOptionByDefault;
        }

        /// <summary>
        /// A value indicating whether or not the given database option shows up in the
        /// intblUserOption table by default
        /// </summary>
        public bool IsIntblUserOptionByDefault {
            get { return _isIntblUserOptionByDefault; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// The base class for all custom parameter attributes
    /// </summary>
    /// <seealso cref="ParameterInDatabaseByDefaultAttribute" />
    /// <seealso cref="ParameterUsageAttribute" />
    public abstract class BaseParamterAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseParamterAttribute"/> class.
        /// </summary>
        protected BaseParamterAttribute() {
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// This attribute is meant to describe the parameter usage in the Reservations
    /// Application
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true, Inherited = false)]
    public sealed class ParameterUsageAttribute : BaseParamterAttribute {
        private string _usage;
        private string _usedOn;

        /// <summary>
        /// Creates an instance of <see cref="ParameterUsageAttribute" />
        /// </summary>
        /// <param name="usedOn">The resource on which the parameter is used on</param>
        /// <param name="usage">The way in which the parameter is used on the given resource</param>
        public ParameterUsageAttribute(string usedOn, string usage) {
            _usage = usage;
            _usedOn = usedOn;
        }

        /// <summary>
        /// The way in which the parameter is used on the given resource
        /// </summary>
        public string Usage {
            get { return _usage; }
        }

        /// <summary>
        /// The resource on which the parameter is used on
        /// </summary>
        public string UsedOn {
            get { return _usedOn; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// This attribute is meant to classify a given field as a parameter that shows up in
    /// the database by default in the Reservations Application
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public sealed class ParameterInDatabaseByDefaultAttribute : BaseParamterAttribute {
        private bool _isInDatabaseByDefault;

        /// <summary>
        /// Creates an instance of <see cref="ParameterInDatabaseByDefaultAttribute" />
        /// </summary>
        /// <param name="inDatabaseByDefault">A value indicating whether or not the given parameter shows
        /// up in the database by default</param>
        public ParameterInDatabaseByDefaultAttribute(bool inDatabaseByDefault) {
            _isInDatabaseByDefault = inDatabaseByDefault;
        }

        /// <summary>
        /// A value indicating whether or not the given database option shows up in the
        /// database by default
        /// </summary>
        public bool InDatabaseByDefault {
            get { return _isInDatabaseByDefault; }
        }
    }
}
namespace Obbevo.Core {
    /// <summary>
    /// A class that implements the <see cref="IEqualityComparer"/> interface
    /// that makes case insensitive comparisons
    /// </summary>
    [Serializable]
    public class HashTableComparer : IEqualityComparer {
        private CaseInsensitiveComparer _comparer;

        #region constructors

        /// <summary>
        /// Creates a new instance of the
        /// <see cref="HashTableComparer" /> class
        /// </summary>
        public HashTableComparer() {
            // The invariant culture keeps key matching the same on every machine regardless of the
            // OS locale.
            _comparer = CaseInsensitiveComparer.DefaultInvariant;
        }

        /// <summary>
        /// Creates a new instance of the 
        /// <see cref="HashTableComparer" /> class
        /// </summary>
        /// <param name="culture">The 
        /// <see cref="System.Globalization.CultureInfo"/> of
        /// the comparer to create</param>
        public HashTableComparer(CultureInfo culture) {
            _comparer = new CaseInsensitiveComparer(culture);
        }

        #endregion

        #region IEqualityComparer Members

        /// <summary>
        /// Returns true if the two strings provided are equal (case insensitive)
        /// </summary>
        /// <param name="x">The first string in the comparison</param>
        /// <param name="y">The second string in the comparison</param>
        /// <returns>True if equal, false otherwise</returns>
        public bool Equals(object x, object y) {
            // CaseInsensitiveComparer compares strings ignoring case and falls back to ordinary
            // comparison for other types; a result of zero is treated as equality.
            if (_comparer.Compare(x, y) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// The hash for a given key
        /// </summary>
        /// <param name="obj">The object to get the lower case string
        /// hash from.  Dictionary keys should all be of type 
        /// string</param>
        /// <returns>The hashcode representation</returns>
        public int GetHashCode(object obj) {
            // The hash is taken from the invariant lowercase form so it does not depend on the
            // thread culture; a comparer built with another culture could still call keys equal
            // that hash apart; a null key throws here.
            return obj.ToString().ToLowerInvariant().GetHashCode();
        }

        #endregion
    }
}
namespace Obbevo.Core
{
	#region Utilities
	/// <summary>
	/// Globalization-aware general purpose utilities.  These
	/// should **explicitly** state and enforce their 
	/// CultureInfo requirements
	/// </summary>
	public sealed class Utilities
	{
		#region constructors

		/// <summary>
		/// Disable public creation of <see cref="Utilities" /> per
		/// http://msdn2.microsoft.com/en-us/library/ms229060(en-US,vs.80).aspx
		/// </summary>
		private Utilities() {
		}

		#endregion		

		#region methods

		#region Int32 converters

		/// <summary>
		/// Converts an object to a database-safe Int32 culture-insensitively
		/// </summary>
		/// <param name="o">Object to convert to an int</param>
		/// <returns>The database-safe int</returns>
		public static int GetInt(object o) {
			// Null converts to 0 through Convert.ToInt32; text that is not a number or is out of
			// range throws.
			return Convert.ToInt32(o, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts an object to an Int32 culture-insensitively.  If
		/// an error is encountered or the string is null or empty, the
		/// default value is returned.
		/// </summary>
		/// <param name="o">Object to convert to an int</param>
		/// <param name="defaultValue">Default Int32 value in the event
		/// an exception or error is encountered</param>
		/// <returns>The Int32 value or if there's an exception, the 
		/// default value</returns>
		public static int GetInt(object o, int defaultValue) {
			try {
				// Null and an empty ToString result give the default without a conversion attempt;
				// any other failure, such as "abc" or a value past Int32 range, also gives the
				// default through the catch.
				if (null == o || String.Empty == o.ToString())
					return defaultValue;

				return Convert.ToInt32(o, CultureInfo.InvariantCulture);
			}
			catch {
				return defaultValue;
			}
		}

		/// <summary>
		/// Converts an object to an Int32 using the current
		/// CultureInfo (that of the OS).
		/// </summary>
		/// <param name="o">Object to convert to an int</param>
		public static int GetLocalizedInt(object o) {
			return Convert.ToInt32(o, CultureInfo.CurrentCulture);
		}

		#endregion

		#region Double (currency placeholder) converter

		/// <summary>
		/// Converts an object to a double (for currency calcs) culture-insensitively. 
		/// </summary>
		/// <param name="o">Object to convert to a Double</param>
		/// <returns>A Double (generally used for currency-based
		/// amounts</returns>
		public static double GetDouble(object o) {
			return Convert.ToDouble(o, CultureInfo.InvariantCulture);
		}

		#endregion

		#region Time methods

		/// <summary>
		/// Returns a valid (DateTime) time (hh:mm am/pm) culture-
		/// insensitively.  Backwards compatible so it doesn't break
		/// the database.  
		/// </summary>
		/// <example>
		/// <code>
		/// Utilities.GetTime("07:00 AM");
		/// </code>
		/// </example>		
		/// <param name="time">String representation of the time</param>
		/// <returns>A proper DateTime with the date 01/01/1900</returns>
		public static DateTime GetTime(string time) {
			// The time text is appended to a fixed invariant date, so "07:00 AM" becomes
			// 1900-01-01 07:00 and only the time of day carries meaning.
			return Convert.ToDateTime("1900-01-01 " + time, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Converts an object to a localized time in the 01/01/1900 format
		/// (so .NET can properly parse it when it's read from the database)
		/// </summary>
		/// <param name="time">The time (in object form) to convert using the current
		/// culture</param>
		/// <returns>A proper DateTime with the date 01/01/1900</returns>
		public static DateTime GetLocalizedTime(object time) {
			if (time == null)
				throw new ArgumentNullException("time", Resources.ObjectMustNotBeNull);

			// The 1900-01-01 date is written in the current culture's short date format so it
			// parses back in that same culture along with the time text.
			return Convert.ToDateTime(new DateTime(1900, 1, 1).ToShortDateString() + " " + time, CultureInfo.CurrentCulture);
		}

		#endregion

		#region Date methods

		/// <summary>
		/// Gets a date culture-insensitively.
		/// </summary>
		/// <param name="o">Object to convert to a date (assumes no conversion needed for
		/// globalization)</param>
		/// <returns>A date based on the culture-insensitive representation</returns>
		public static DateTime GetDate(object o) {
			return Convert.ToDateTime(o, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gets a date time (used for calculations) using the current culture.
		/// </summary>
		/// <param name="dateOnly">Represents a date (month/day/year) in a DateTime format</param>
		/// <param name="timeOnly">Represents a time (hh:mm:ss) in a DateTime format</param>
		/// <returns>A date time combining the date and the time of day</returns>
		public static DateTime GetDateTime(DateTime dateOnly, DateTime timeOnly) {
			// No culture is passed, so the string is written and parsed with the current thread
			// culture; both halves must round-trip in it.
			return Convert.ToDateTime(dateOnly.ToShortDateString() + " " + timeOnly.TimeOfDay.ToString());
		}

		/// <summary>
		/// Gets a date time (used for calculations) using the current culture.
		/// </summary>
		/// <param name="dateOnly">Represents a date (month/day/year) in a DateTime format</param>
		/// <param name="timeOnly">Represents a time (hh:mm:ss) in a TimeSpan format</param>
		/// <returns>A date time combining the date and the time span</returns>
		public static DateTime GetDateTime(DateTime dateOnly, TimeSpan timeOnly) {
			// TimeSpan.ToString gives "hh:mm:ss", so a span of a day or more adds a "d." prefix
			// that this parse does not accept.
			return Convert.ToDateTime(dateOnly.ToShortDateString() + " " + timeOnly.ToString());
		}

		/// <summary>
		/// Converts an object to a localized DateTime variable using the current
		/// culture
		/// </summary>
		/// <param name="o">Object to convert to a DateTime cleanly based on the
		/// current culture</param>
		/// <returns>The newly localized date</returns>
		public static DateTime GetLocalizedDate(object o) {
			return Convert.ToDateTime(o, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Sometimes you have to put a day in the date cell of the database to pad for sorting
		/// (for dates that are actually time).  This gets a date from that date/day format.
		/// </summary>
		/// <param name="o">The date to convert</param>
		/// <returns>The date parsed from the localized string</returns>
		public static DateTime GetDateFromDateWithDay(object o) {
			// A null argument throws NullReferenceException here; no default is returned.
			string date = o.ToString();
			DateTimeFormatInfo localizedInfo = DateTimeFormatInfo.CurrentInfo;
			// The string is split on the current culture's date separator; more than three parts
			// means a day or time suffix sits after the year, so only the first three parts are
			// put back together.
			string[] dateParts = date.Split(localizedInfo.DateSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			if (dateParts.Length > 3) {
				// With a "/" separator, "3/14/2011/Mon" splits into four parts and becomes
				// "3/14/2011".
				date = string.Format(CultureInfo.CurrentCulture, "{0}{3}{1}{3}{2}", dateParts[0], dateParts[1], dateParts[2], localizedInfo.DateSeparator);
			}
			else {
				// With three or fewer parts anything after the first space, such as a day name or
				// time, is cut off; "3/14/2011 Mon" becomes "3/14/2011".
				int spaceIndex = date.IndexOf(" ", 0);
				if (spaceIndex >= 0)
					date = date.Substring(0, spaceIndex);
			}
			// The rebuilt string is parsed in the current culture, so the stored text must use the
			// same culture's date order.
			return Convert.ToDateTime(date, CultureInfo.CurrentCulture);
		}

		#endregion

		#region Bool methods

		/// <summary>
		/// Gets a bool value culture-insensitively.
		/// </summary>
		/// <param name="o">Bool to convert based on the
		/// culture-insensitive representation</param>
		/// <returns>A culture-insensitively derived bool</returns>
		public static bool GetBool(object o) {
			return Convert.ToBoolean(o, CultureInfo.InvariantCulture);
		}

		#endregion


		#region string methods

		/// <summary>
		/// Converts an object to a date with the abbreviated day of the week
		/// </summary>
		/// <param name="o">Object to convert to a date with day of week</param>
		/// <returns>The date with day of week</returns>
		public static string GetLocalizedDateWithDay(object o) {
			if (null == o || o.ToString().Length == 0)
				return string.Empty;

			// An empty value gives an empty string above; otherwise the result is the short date
			// followed by the current culture's abbreviated day name.
			DateTime date = Convert.ToDateTime(o, CultureInfo.CurrentCulture);
			return date.ToShortDateString() + " " + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedDayName(date.DayOfWeek);
		}


		/// <summary>
		/// Protects appliction from crashing in the case when 
		/// user input is passed into String::Format.
		/// </summary>
		/// <param name="s">Format string.</param>
		/// <param name="args">An array of Object containing zero or 
		/// more objects to format.</param>
		/// <returns>A copy of s in which the format items have been 
		/// replaced by the System::String equivalent of the 
		/// corresponding instances of Object in args. </returns>
		/// <example> 
		/// This sample illustrates a safe gueard to prevent
		/// user input directly into the String::Format.
		/// <code> 
		/// Label1.Text = 
		///		Utilities.SafeStringFormat(strings.Orders.ReservationInfo, new object[] {arrive, depart})+ " " + 
		///		Utilities.SafeStringFormat(currentReservationTracking.ReservationInformation, new object[] {GE(resource.ReservationPrefix, reservationID)}); 
		///	</code> 
		///	</example>
		public static string SafeStringFormat(string s, params object[] args)
		{
			// With no arguments the string is returned untouched, so text holding literal braces
			// is never run through String.Format.
			if (args == null || args.Length == 0)
				return s;

			try {
				return String.Format(CultureInfo.CurrentCulture, s, args);
			}
			catch (FormatException) {
				return s;
			}
		}

		#endregion

		#region database utilities

		/// <summary>
		/// Converts a date (used for database insertion) into
		/// a database-ready parameter based on a raw date.
		/// </summary>
		/// <param name="d">The Datetime variable to clean</param>
		/// <returns>A DBNull.Value if the variable is not properly
		/// set or the actual DateTime variable passed in</returns>
		public static object CleanDateParameter(DateTime d) {
			// DateTime.MinValue is read as an unset date and sent as a database null.
			if (d == DateTime.MinValue)
				return DBNull.Value;

			return d;
		}

		/// <summary>
		/// Converts a string (used for database insertion) into
		/// a database-ready parameter.
		/// </summary>
		/// <param name="s">The string to clean</param>
		/// <returns>A DBNull.Value if the variable is not properly
		/// set or the trimmed string passed in</returns>
		public static object CleanStringParameter(string s) {
			return Utilities.CleanStringParameter(s, false);
		}

		/// <summary>
		/// Converts a string (used for database insertion) into
		/// a database-ready parameter.
		/// </summary>
		/// <param name="s">The string to clean</param>
		/// <param name="allowEmpty">A value indicating if a string is
		/// empty and should still be converted to an empty string.  This 
		/// is assumed to be false</param>
		/// <returns>A DBNull.Value if the variable is not properly
		/// set or the trimmed string passed in</returns>
		public static object CleanStringParameter(string s, bool allowEmpty) {
			if (null == s)
				return DBNull.Value;

			// Whitespace-only text counts as empty; with allowEmpty true it is stored as an empty
			// string rather than DBNull.
			if (s.Trim().Length == 0 && !allowEmpty)
				return DBNull.Value;

			// Stored text is always trimmed, so leading and trailing spaces never reach the
			// database.
			return s.Trim();
		}

		#endregion

		#region Data Source sorting utilities

		/// <summary>
		/// Returns a sort collection that sorts by opt group and the created key.
		/// </summary>
		/// <param name="secondSort">Describes the second sort to occur, usually used to sort by display text ("Name")</param>
		/// <param name="secondSortDirection">The <see cref="ListSortDirection" /> in which the items
		/// should be sorted</param>
		/// <param name="suppressOptGroups">A value indicating whether or not opt groups should be
		/// considered a key for sorting</param>
		/// <returns>A collection of <see cref="PropertySorter" /> objects that represents two sorts
		/// (the second is based on the inputted parameters).</returns>
        public static Collection<PropertySorter> SortersForDropDown(string secondSort, ListSortDirection secondSortDirection, bool suppressOptGroups) {
			Collection<PropertySorter> rtn = new Collection<PropertySorter>();
			// The opt group sort comes first so items are grouped before being ordered by the
			// second key within each group.
			if (!suppressOptGroups) {
				rtn.Add(new PropertySorter("OptGroup", ListSortDirection.Ascending));
			}
			rtn.Add(new PropertySorter(secondSort, secondSortDirection));
			return rtn;
		}
		
		#endregion

		#region String utilities

		/// <summary>
		/// Determines whether a string consists only of letters, spaces and
		/// apostrophes and has a length within the given bounds.
		/// </summary>
		/// <param name="s">The string to check</param>
		/// <param name="minLength">An integer specifying the minimum length</param>
		/// <param name="maxLength">An integer specifying the maximum length</param>
		/// <returns>Whether or not the specified string fits the parameters</returns>
		public static bool IsSafeString(string s, int minLength, int maxLength) {
			// The bounds go straight into the quantifier, so minLength must not exceed maxLength
			// and both must be non-negative or the pattern fails to build; a null string throws
			// ArgumentNullException.
			return Regex.IsMatch(s, @"^[\p{L}\p{Zs}\p{Lu}\p{Ll}\']{" + minLength + "," + maxLength + @"}$");
		}

		/// <summary>
		/// Gives a General purpose currency format string
		/// based on the given currency symbol and a value
		/// indicating if it should be a leading or trailing
		/// currency symbol
		/// </summary>
		/// <param name="symbol">The currency symbol on which
		/// to format</param>
		/// <param name="isTrailing">True if the currency symbol
		/// should be on the right side (leading is on the left)</param>
		/// <returns>The currency format string</returns>
		public static string CurrencyFormat(string symbol, bool isTrailing) {
			// The symbol sits inside the custom format, so "€" with isTrailing gives "{0:0.00€}"
			// and 3.5 formats as "3.50€"; symbols holding format characters such as "." or "0"
			// would be read as format codes.
			if (isTrailing)
				return "{0:0.00" + symbol + "}";

			return "{0:" + symbol + "0.00}";
		}

		#endregion

		/// <summary>
		/// Determines whether the given start and end times form an all day event.
		/// </summary>
		/// <param name="eventStart">The start time for the event to determine if it "all day"</param>
		/// <param name="eventEnd">The end time for the event to determine if it "all day"</param>
		/// <returns>A value indicating whether or not the dates passed in form an all day evewnt</returns>
		public static bool IsEventAllDay(DateTime eventStart, DateTime eventEnd) {
			DateTime start = eventStart.Date;
			// The end is one second before the next midnight, so for March 14 it is 23:59:59.
			DateTime end = start.AddDays(1).AddSeconds(-1);

			//Now check to see if it's in the ranges 
			return ((eventStart.CompareTo(start) >= 0 && eventStart.CompareTo(start.AddMinutes(5)) <= 0) &&
					(eventEnd.CompareTo(end) <= 0 && eventEnd.CompareTo(end.AddMinutes(-5)) >= 0));
		}

	    /// <summary>
	    /// Returns true if the email for is in a valid format
	    /// </summary>
	    /// <param name="strIn">The email to verify</param>
	    /// <returns>True, if the email is valid</returns>
	    public static bool IsValidEmail(string strIn) {
	        // Null or empty input returns false before the regex runs, since Regex.IsMatch throws
	        // on null.
	        if (string.IsNullOrEmpty(strIn))
	            return false;

	        // Return true if strIn is in valid e-mail format.
	        try {
	            // The local part allows dotted atoms of word and symbol characters; the domain is
	            // either dotted labels ending in a 2 to 4 letter suffix or a dotted quad of 1 to 3
	            // digit groups, with no check that each group stays within 0 to 255.
	            return Regex.IsMatch(strIn,
	                   @"^[\w!#$%&'*+\-/=?\^_`{|}~]+(\.[\w!#$%&'*+\-/=?\^_`{|}~]+)*" +
	                   @"@((([\-\w]+\.)+[a-zA-Z]{2,4})|(([0-9]{1,3}\.){3}[0-9]{1,3}))$");
	        }
	        catch (Exception) {
	            return false;
	        }
	    }

		#endregion
	}
	#endregion

	#region UtilityExtensions
	/// <summary>
	/// Extension forms of the <see cref="Utilities" /> converters
	/// </summary>
	public static class UtilityExtensions
	{
		public static int GetInt(this object o) {
			return Utilities.GetInt(o);
		}

		public static double GetDouble(this object o) {
			return Utilities.GetDouble(o);
		}

		public static DateTime GetDate(this object o) {
			return Utilities.GetDate(o);
		}

		public static bool GetBool(this object o) {
			return Utilities.GetBool(o);
		}

		public static object CleanStringParameter(this string s) {
			return Utilities.CleanStringParameter(s);
		}
	}
	#endregion
}
namespace Obbevo.Core
{
	#region GenericComparer
	/// <summary>
	/// Provides a comparer to sort objects of type T based on multiple properties of that type.
	/// </summary>
	/// <typeparam name="T">The type of object to compare.</typeparam>
	public sealed class GenericComparer<T> : IComparer<T>
	{
		#region fields

		private Collection<PropertySorter> _propertySorters;

		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of <see cref="GenericComparer{T}"/>
		/// </summary>
		/// <param name="sortByProperties"><see cref="Collection{PropertySorter}"/></param>
		public GenericComparer(Collection<PropertySorter> sortByProperties) {
			_propertySorters = sortByProperties;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="GenericComparer{T}"/>
		/// </summary>
		/// <param name="propertyName">Name of property to sort.</param>
		public GenericComparer(string propertyName) : this(propertyName, ListSortDirection.Ascending) {}

		/// <summary>
		/// Initializes a new instance of <see cref="GenericComparer{T}"/>
		/// </summary>
		/// <param name="propertyName">Name of property to sort.</param>
		/// <param name="direction"><see cref="ListSortDirection"/> to sort the property.</param>
		public GenericComparer(string propertyName, ListSortDirection direction) {
			_propertySorters = new Collection<PropertySorter>();
			_propertySorters.Add(new PropertySorter(propertyName, direction));
		}

		#endregion

		#region methods

		#region IComparer interface requirements

		/// <summary>
		/// Compares two properties of type T.  If both properties are the same T's then
		/// the method returns 0 indicating equality.  The first level of recursion
		/// is needed to make the comparison.
		/// </summary>
		/// <param name="x">First property to compare.</param>
		/// <param name="y">Second property to compare.</param>
		/// <returns>0, if x & y are the same, -1 if x comes before y and 1 if x comes after y.</returns>
		public int Compare(T x, T y) {
			// An empty sorter list makes every pair equal; a null list throws here because the
			// first constructor stores its argument without a check.
			if (_propertySorters.Count == 0) return 0;
			return recursiveCompare(0, x, y);
		}

		#endregion

		#region private methods

		/// <summary>
		/// This does all the work.  It's recursive so that the collection of sort properties
		/// can determine how to sort the objects of type T.  If there are two or more sort
		/// propeties then once there is finally a winner the comparison stops.
		/// These properties must implement <see cref="IComparable" />
		/// </summary>
		/// <param name="onLevel">Determines which level of the recursion we're on.</param>
		/// <param name="x">First property to compare.</param>
		/// <param name="y">Second property to compare.</param>
		/// <returns>0, if x & y are the same, -1 if x comes before y and 1 if x comes after y.</returns>
		private int recursiveCompare(int onLevel, T x, T y) {
			int result = 0;

			// Levels past the last sorter return 0, so the recursion ends when every sorter ties;
			// each sorter is read by index, so the collection's order is the tie-break order.
			if ((_propertySorters.Count - 1) >= onLevel) {
				PropertySorter propertySorter = _propertySorters[onLevel];
				// The property is looked up by name on T each time; a misspelled name gives a null
				// PropertyInfo and the next line throws NullReferenceException.
				PropertyInfo property = typeof(T).GetProperty(propertySorter.PropertyName);
				// Both values are cast to IComparable, so a sort property must return a comparable
				// type; a null value on x throws when CompareTo is called on it.
				IComparable xValue = (IComparable)property.GetValue(x, null);
				IComparable yValue = (IComparable)property.GetValue(y, null);

				if (propertySorter.SortDirection == ListSortDirection.Ascending) {
					result = xValue.CompareTo(yValue);
				}
				else {
					// Descending order swaps the operands rather than negating the result, so a
					// CompareTo that returns int.MinValue cannot overflow here.
					result = yValue.CompareTo(xValue);
				}

				// if it's different we have our winner
				// if they're the same, go again with
				// the next sorter
				if (result == 0) {
					// The level is incremented before the call, so each tie moves on to the next
					// sorter; with two sorters, Name then Id, two items with equal Name are
					// ordered by Id.
					result = recursiveCompare(++onLevel, x, y);
				}
			}
			return result;
		}

		#endregion
		#endregion
	}
	#endregion
}
namespace Obbevo.Core
{
	/// <summary>
	/// Encapsulates the sort direction and the property name to
	/// sort.  An entire collection of these represents the application sort
	/// of a given Data Source
	/// </summary>
	public sealed class PropertySorter
	{
		#region construction

		/// <summary>
		/// Initializes a new instance of <see cref="PropertySorter"/>
		/// </summary>
		/// <param name="name">Name of property/column to sort</param>
		/// <param name="direction">Direction in which to sort property/column</param>
		public PropertySorter(string name, ListSortDirection direction) {
			PropertyName = name;
			SortDirection = direction;
		}

		#endregion

		#region properties
		/// <summary>
		/// Gets/Sets the name of the property/column
		/// </summary>
		public string PropertyName { get; set; }

		/// <summary>
		/// Gets/Sets the sort direction
		/// </summary>
		public ListSortDirection SortDirection { get; set; }
		#endregion
	}
}
namespace Obbevo.Core
{
	#region ToolTipRowItem
	/// <summary>
	/// Represents a generic ToolTip row for an item
	/// </summary>
	public class ToolTipRowItem
	{
		private string _label;
		/// <summary>
		/// Gets/sets the property name that identifies
		/// the label to the left of the colon in the pop up tooltip
		/// </summary>
		public string Label {
			get { return _label; }
			set { _label = value; }
		}

		private string _dataFormatString = "{0}";
		/// <summary>
		/// Gets/sets the format string requested for
		/// formatting the tooltip item (e.g. "{0:d}-{1}")
		/// </summary>
		public string DataFormatString {
			get { return _dataFormatString; }
			set { _dataFormatString = value; }
		}

        private Collection<string> _propertyNames;
		/// <summary>
		/// Allows for multiple "PropertyName" definitions
		/// Used in conjunction with DataFormatString to format
		/// strings (e.g. "{0:d}-{1}").
		/// </summary>
        /// <see cref="System.Collections.ObjectModel.Collection{T}"/>
		public Collection<string> PropertyNames {
			get { return _propertyNames; }
		}

		/// <summary>
		/// Creates a new instance of a <see cref="ToolTipRowItem"/>
		/// </summary>
		/// <param name="label">displayed to the left of the colon in the item's tool tip</param>
		/// <param name="propertyName">used to derive the value to the right of the colon in the tool tip</param>
		public ToolTipRowItem(string label, string propertyName)
            : this(label, "{0}", propertyName) {
		}

		/// <summary>
        /// Creates a new instance of a <see cref="ToolTipRowItem"/>
		/// </summary>
		/// <param name="label">displayed to the left of the colon in the item's tool tip</param>
		/// <param name="format">describes the format string to apply to the tooltip item (e.g. "{0:d})</param>
		/// <param name="propertyName">used to derive the value to the right of the colon in the tool tip</param>
		public ToolTipRowItem(string label, string format, string propertyName) {
			_label = label;
			_dataFormatString = format;
			_propertyNames = new Collection<string>();
			_propertyNames.Add(propertyName);
		}

		/// <summary>
		/// Creates a new instance of a <see cref="ToolTipRowItem"/>
		/// </summary>
		/// <param name="label">displayed to the left of the colon in the item's tool tip</param>
		/// <param name="format">describes the format string to apply to the tooltip item (e.g. "{0:d}-{1})</param>
		/// <param name="propertyNames">used to derive the values to the right of the colon in the tool tip</param>
		/// <remarks>You must have as many propertyName items defined as you do values used in the format string</remarks>
		public ToolTipRowItem(string label, string format, IList<string> propertyNames)
		{
			_label = label;
			_dataFormatString = format;
			_propertyNames = new Collection<string>(propertyNames);
		}
	}
	#endregion
}
namespace Obbevo.Core
{
    /// <summary>
	/// Helpers for working with <see cref="XmlTextWriter" /> objects
    /// </summary>
	public abstract class XmlHelper {

        /// <summary>
        /// Gets an <see cref="XmlTextWriter"/> which will
        /// then need to be cleaned up.
        /// </summary>
        /// <param name="sb">The string builder to use to write the XML</param>
        /// <returns>A properly initialized XmlTextWriter</returns>
        public static XmlTextWriter GetWriter(StringBuilder sb) {
            return GetWriter(sb, null, true);
        }
        /// <summary>
        /// Gets an <see cref="XmlTextWriter"/> which will
        /// then need to be cleaned up.
        /// </summary>
        /// <param name="sb">The string builder to use to write the XML</param>
        /// <param name="elementName">The element to store the child nodes in</param>
        /// <returns>A properly initialized XmlTextWriter</returns>
        public static XmlTextWriter GetWriter(StringBuilder sb, string elementName) {
            return GetWriter(sb, elementName, true);
        }
		/// <summary>
		/// Gets an Xml Writer to "write" XML to a string builder based on the
		/// parameters passed in
		/// </summary>
		/// <param name="sb">The string builder to use to write the XML</param>
        /// <param name="elementName">The element to store the child nodes in...can
        /// be null or empty to not write a root level element just the child 
        /// element</param>
        /// <param name="includeHeader">Adds the xml header in line.  Defaults to
        /// true for filter serialization.</param>
		/// <returns>A properly initialized XmlTextWriter</returns>
        public static XmlTextWriter GetWriter(StringBuilder sb, string elementName, bool includeHeader) {
            // The StringWriter reports UTF-16, which is why the written header names utf-16
            // encoding.
            XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb, CultureInfo.InvariantCulture));
            // The header is written raw, so the writer does not treat it as a declaration and it
            // must come before any element.
            if (includeHeader) writer.WriteRaw("<?xml version=\"1.0\" encoding=\"utf-16\" ?>");
            // A root element is opened only when a name is given; with no name, writing more than
            // one top-level element makes the output a fragment.
            if (!string.IsNullOrEmpty(elementName)) {
                writer.WriteStartElement(elementName);
            }

            return writer;
        }

		/// <summary>
		/// Properly ends and closes an <see cref="XmlTextWriter" />
		/// </summary>
		/// <param name="writer">The writer object to clean up</param>
		public static void CleanUpWriter(XmlWriter writer) {
			if (null == writer)
				return;

			// WriteEndElement closes the innermost open element, so this expects the root from
			// GetWriter to still be open; calling it when nothing is open throws
			// InvalidOperationException.
			writer.WriteEndElement();
			writer.Flush();
			// Closing the writer also closes the StringWriter, but the text is already in the
			// caller's StringBuilder.
			writer.Close();
		}
    }
}
namespace Obbevo.Core.Configuration {
    /// <summary>
    /// A generic EventArgs class for firing off configuration change events
    /// </summary>
    [Serializable]
    public class ConfigurationChangedEventArgs : EventArgs {
        private readonly string SECTION_NAME;

        /// <summary>
        /// Creates a <see cref="ConfigurationChangedEventArgs" /> instance
        /// that has a strong reference to a section name
        /// </summary>
        /// <param name="sectionName">The section name.</param>
        public ConfigurationChangedEventArgs(string sectionName) {
            SECTION_NAME = sectionName;
        }

        /// <summary>
        /// Gets the section name of a given configuration change
        /// </summary>
        public string SectionName {
            get { return SECTION_NAME; }
        }
    }
}
namespace Obbevo.Core.Configuration
{
	#region Defaults
	/// <summary>
	/// Framework defaults across the application
	/// </summary>
	public sealed class Defaults {

		/// <summary>
        /// The constant default connection to be used by all Connection String providers
		/// in the application
		/// </summary>
		private const string DEFAULT_CONNECTION_NAME = "obbevoConnection";
        /// <summary>
        /// The app settings key that can override the default connection name
        /// </summary>
        private const string APP_SETTINGS_OVERRIDE_NAME = "obbevoConnectionStringName";

		/// <summary>
		/// Disable public "instanced" instances of <see cref="Defaults" />
		/// </summary>
		private Defaults() {
		}

		/// <summary>
        /// Gets the connection string name that is being used in sub-configuration elements
        /// </summary>
		public static string ConnectionName {
			get {
                // A non-empty app setting overrides the built-in connection name; an empty or
                // missing setting falls back to the default.
                return !string.IsNullOrEmpty(ConfigurationManager.AppSettings[APP_SETTINGS_OVERRIDE_NAME]) 
					? ConfigurationManager.AppSettings[APP_SETTINGS_OVERRIDE_NAME] 
					: DEFAULT_CONNECTION_NAME;
			}
		}
	}
	#endregion
}
namespace Obbevo.Core.Configuration {
    #region GenericEnumeratorWrapper
    /// <summary>
    /// Wraps the a non-generic enumerator in a generic enumerator
    /// </summary>
    /// <typeparam name="T">The type derived when using the 
    /// <see cref="IEnumerable{T}"/> interface to cycle through items 
    /// in a <see cref="NamedElementCollection{T}"/></typeparam>
    internal class GenericEnumeratorWrapper<T> : IEnumerator<T> {
        private IEnumerator _wrappedEnumerator;

        /// <summary>
        /// Creates a new instance of a <see cref="GenericEnumeratorWrapper{T}"/>
        /// </summary>
        /// <param name="wrappedEnumerator"><see cref="IEnumerator"/> that needs to be wrapped so to 
        /// be used as a <see cref="IEnumerator{T}"/></param>
        internal GenericEnumeratorWrapper(IEnumerator wrappedEnumerator) {
            this._wrappedEnumerator = wrappedEnumerator;
        }

        #region IEnumerator<T> Members
        T IEnumerator<T>.Current {
            // The cast throws InvalidCastException if the wrapped collection holds an item that is
            // not a T.
            get { return (T)this._wrappedEnumerator.Current; }
        }
        /// <summary>
        /// Releases the underlying <see cref="IEnumerator"/> 
        /// </summary>
        void IDisposable.Dispose() {
            // Dispose only drops the reference; any later call on this wrapper throws
            // NullReferenceException.
            this._wrappedEnumerator = null;
        }
        #endregion

        #region IEnumerator Members
        object IEnumerator.Current {
            get { return this._wrappedEnumerator.Current; }
        }

        bool IEnumerator.MoveNext() {
            return this._wrappedEnumerator.MoveNext();
        }

        void IEnumerator.Reset() {
            this._wrappedEnumerator.Reset();
        }
        #endregion
    }
    #endregion
}
namespace Obbevo.Core.Configuration
{
	#region NamedConfigurationElement
	/// <summary>
	/// Sets the "Name" property
	/// which is a "unique" attribute/key to the framework
	/// being inherited
	/// </summary>
	public class NamedConfigurationElement : ConfigurationElement, IObjectWithName
	{
		#region constants

		/// <summary>
		/// Represents a constant declaration of the
		/// canonical 'Name' property of all 
		/// NamedConfigurationElement nodes in the configuration.
		/// </summary>
		public const string NAME_PROPERTY = "name";

		#endregion

		#region constructor

		#region NamedConfigurationElement()
		/// <summary>
		/// Initializes a new instance of <see cref="NamedConfigurationElement"/>
		/// </summary>
		public NamedConfigurationElement() { }
		#endregion

		#region NamedConfigurationElement(name)
		/// <summary>
		/// Initializes a new instance of <see cref="NamedConfigurationElement"/>
		/// </summary>
		/// <param name="name">Name of element</param>
		/// <remarks>The constructor created must still be accessible
		/// depending on your properties defined in the 
		/// derived (child) constructor.</remarks>
		public NamedConfigurationElement(string name) {
			this.Name = name;
		}
		#endregion

		#endregion

		#region properties

		/// <summary>
		/// Property defining Name of configuration element
		/// </summary>
		[ConfigurationProperty(NAME_PROPERTY, IsKey = true, DefaultValue = "Name", IsRequired = true)]
		[StringValidator(MinLength = 1)]
		public string Name {
			// The property is required, has a default and a minimum length of 1, so an empty name
			// fails validation when it is set or loaded.
			get { return (string)this[NAME_PROPERTY]; }
			set { this[NAME_PROPERTY] = value; }
		}

		#endregion

		#region methods

		/// <summary>
		/// Deserializes the element from the reader, reading
		/// the whole element
		/// </summary>
		/// <param name="reader"><see cref="XmlReader" /> to deserialize from</param>
		public void DeserializeElement(XmlReader reader) {
			// Passing false reads the whole element, not only its key attributes.
			base.DeserializeElement(reader, false);
		}

		#endregion
	}
	#endregion
}
namespace Obbevo.Core.Configuration {
    #region NamedElementCollection<T>
    /// <summary>
    /// Represents a collection of named configuration elements.
    /// This allows for certain named entity pool behavior
    /// </summary>
    /// <typeparam name="T">Named configuration element</typeparam>
    public class NamedElementCollection<T> : ConfigurationElementCollection, IEnumerable<T>
        where T : NamedConfigurationElement, new() {
        #region methods
        /// <summary>
        /// Performs the specified action on each element of the <see cref="NamedElementCollection{T}"/>.
        /// </summary>
        /// <param name="action">The <see cref="Action{T}"/> delegate to perform on each element
        /// of the <see cref="NamedElementCollection{T}"/>.</param>
        public void ForEach(Action<T> action) {
            //  Process each element in the collection...
            for (int lcv = 0; lcv < Count; lcv++) {
                //  Executing delegate on the current element...
                action(Get(lcv));
            }
        }

        /// <summary>
        /// Retrieves an element of type T from the collection at the specified
        /// index.
        /// </summary>
        /// <param name="index">The index of the element to retrieve.</param>
        /// <returns>The element at the index</returns>
        public T Get(int index) {
            return (T)BaseGet(index);
        }

        /// <summary>
        /// Adds the element the property collection.
        /// </summary>
        /// <param name="element">The T to add.</param>
        public void Add(T element) {
            // Passing true makes a duplicate name throw instead of quietly replacing the existing
            // element.
            BaseAdd(element, true);
        }

        /// <summary>
        /// Retrieves an element of type T from the collection 
        /// with the name specified.
        /// </summary>
        /// <param name="name">The name of the T to retrieve.</param>
        /// <returns>The element with the name, or null</returns>
        public T Get(string name) {
            // A missing name returns null instead of throwing.
            return BaseGet(name) as T;
        }

        /// <summary>
        /// Determines if the collection contains an element with the name
        /// specified.
        /// </summary>
        /// <param name="name">The name of the property to look for.</param>
        /// <returns>True if the element exists</returns>
        public bool Contains(string name) {
            return BaseGet(name) != null;
        }

        /// <summary>
        /// Removes the T from the collection that matches the
        /// type name specified.
        /// </summary>
        /// <param name="name">T name to remove.</param>
        public void Remove(string name) {
            BaseRemove(name);
        }

        /// <summary>
        /// Clear all items in the <see cref="NamedElementCollection{T}" />.
        /// </summary>
        public void Clear() {
            BaseClear();
        }
        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="NamedElementCollection{T}"/> instance.
        /// </summary>
        /// <returns>An enumerator that iterates through the <see cref="NamedElementCollection{T}"/> instance.</returns>
        new public IEnumerator<T> GetEnumerator() {
            // The new enumerator hides the base one so that foreach over this type yields T
            // directly.
            return new GenericEnumeratorWrapper<T>(base.GetEnumerator());
        }
        #endregion

        #region overridden implementation
        /// <summary>
        /// Creates a new <see cref="ConfigurationElement"/>.
        /// </summary>
        /// <returns>A new element of type T</returns>
        protected override ConfigurationElement CreateNewElement() {
            return new T();
        }

        /// <summary>
        /// Overrides <see cref="ConfigurationElementCollection.GetElementKey"/> to return
        /// the unique key for a <see cref="ConfigurationElement"/>.
        /// </summary>
        /// <param name="element"><see cref="ConfigurationElement"/> to return the key for.</param>
        /// <returns>A <see cref="Object"/> that acts as the key for the specified <see cref="ConfigurationElement"/>.</returns>
        protected override object GetElementKey(ConfigurationElement element) {
            // Elements are keyed by Name, so two elements with the same name cannot both be in the
            // collection.
            return ((T)element).Name;
        }
        #endregion
    }
    #endregion
}
namespace Obbevo.Core.Configuration
{
	#region SerializableConfigurationSection
	/// <summary>
	/// Provides mechanism to easily obtain configuration section
	/// as "raw" xml (not hooked into ConfigurationSection property).
	/// </summary>
	public class SerializableConfigurationSection : 
        ConfigurationSection, IXmlSerializable 
    {
		#region IXmlSerializable Members

		/// <summary>
		/// Not used in serialization
		/// </summary>
		/// <returns>Nothing</returns>
		public XmlSchema GetSchema() {
			// Returning null here is what IXmlSerializable expects when no schema is provided.
			return null;
		}

		/// <summary>
		/// Reads serialized <see cref="ConfigurationSection" />
		/// </summary>
		/// <param name="reader">A proper <see cref="XmlReader" /> instance</param>
		public void ReadXml(XmlReader reader) {
			if (reader == null)
				throw new ArgumentNullException("reader", Resources.ObjectMustNotBeNull);

			// The first Read moves onto the section's own element before the configuration system
			// takes over the parsing.
			reader.Read();
			DeserializeSection(reader);
		}

		/// <summary>
		/// Uses framework provider to serialize the inheriting type
		/// </summary>
		/// <param name="writer">A proper <see cref="XmlWriter" /> instance</param>
		public void WriteXml(XmlWriter writer) {
			if (writer == null)
				throw new ArgumentNullException("writer", Resources.ObjectMustNotBeNull);

			// The section is always serialized in full under a fixed element name, and that text
			// is written raw with no escaping.
			string configSection = SerializeSection(this, "SerializableConfigurationSection", ConfigurationSaveMode.Full);
			writer.WriteRaw(configSection);
		}

		#endregion
	}
	#endregion
}
namespace Obbevo.Core
{
    #region enums

    /// <summary>
    /// The ways in which an account can be created
    /// </summary>
    public enum CreateAccountType
    {
        /// <summary>
        /// Reservation Apps, User Authentication Mgr, and the site itself
        /// </summary>
        Create = 0,

        /// <summary>
        /// Reservation Apps only
        /// </summary>
        Request = 1
    }

    /// <summary>
    /// The types of products
    /// </summary>
    public enum EmsProducts {
        /// <summary>
        /// Definition of the enterprise product
        /// </summary>
        Enterprise = 0,
        /// <summary>
        /// Definition of the professional product
        /// </summary>
        Professional = 1,
        /// <summary>
        /// Definition of the Lite product
        /// </summary>
        Lite = 2,
        /// <summary>
        /// Definition of the MC "product"
        /// </summary>
        MasterCalendar = 3,
        /// <summary>
        /// Definition of the Campus "product"
        /// </summary>
        Campus = 4,
    }

    /// <summary>
    /// Describes the portal home pages
    /// </summary>
    public enum HomePageTypes {
        /// <summary>
        /// Default
        /// </summary>
        None	= -1,
        /// <summary>
        /// My home
        /// </summary>
        MyHome	= 0,
        /// <summary>
        /// Main site page
        /// </summary>
        SiteHome = 1
    }

    /// <summary>
    /// When an object implements <see cref="IBindableToDropDown" />, it
    /// means that the object can be bound to a drop down list
    /// </summary>
    public interface IBindableToDropDown
    {
        /// <summary>
        /// A "SuppressOptGroups" is boolean data field that can be used to supress the displaying
        /// of opt groups in a multi state list.
        /// </summary>
        bool SuppressOptGroups { get; set; }
    }

    /// <summary>
    /// Used to determine what needs to be inserted into
    /// option group items in a DropDown.
    /// </summary>
    public interface IDropDownBindableItem
    {
        /// <summary>
        /// Gets the primary key of the object
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the "Name" of the dropdown item that shows up in the option item
        /// </summary>
        string DropDownDisplay { get; }

        /// <summary>
        /// Gets the option group in which the item in the DropDown is placed under
        /// </summary>
        string OptGroup { get; }
    }

    /// <summary>
    /// This interface describes an interface that the data source for a tool tip control
    /// should inherit (this can be a datasource itself or a custom object).
    /// </summary>
    public interface IToolTip
    {
        /// <summary>
        /// Represents the name of the key to pull out of the data source id keys
        /// collection and the html id tag for the tool tip in the markup
        /// </summary>
        string ToolTipId { get; }

        /// <summary>
        /// Represents the client id of the tag for the tool tip in the html
        /// </summary>
        string ToolTipClientId { get; }

        /// <summary>
        /// Represents the title of the tool tip and the label of the href for the
        /// client side tool tip event to show
        /// </summary>
        string ToolTipTitle { get; }
    }

    /// <summary>
    /// Indicates how the user will be authenticated in the Administration and Portal application.  It's a configuration setting.
    /// </summary>
    public enum PortalAuthenticationMethod {
        /// <summary>
        /// Get the username is present in the raw request headers from the server
        /// </summary>
        ServerVariable = 0,
            /// <summary>
            /// Get the username from the session collection
            /// </summary>
            Session = 1,
            /// <summary>
            /// Get the username from the querystring request
            /// </summary>
            Querystring = 2,
            /// <summary>
            /// Get the username from the form request
            /// </summary>
            Form = 3,
            /// <summary>
            /// Get the username from the cookie of the request
            /// </summary>
            Cookie = 4
    }

    /// <summary>
    /// Documents the various states informing us whether an account is active, pending, etc. 
    /// </summary>
    public enum SecurityState{
    /// <summary>
    /// Represents an unauthenticated user
    /// </summary>
    UserUnauthenticated	= -1,
    /// <summary>
    /// The user's active state in the system
    /// </summary>
    Active	= 0,
    /// <summary>
    /// The user's pending state in the system
    /// </summary>
    Pending	= 1,
    /// <summary>
    /// The user's inactive state in the system
    /// </summary>
    Inactive = 2}

    /// <summary>
    /// Defines what the user wants to have displayed on the Web pages
    /// of the given screen with the intent that multiple screens can reuse
    /// this enum
    /// </summary>
    public enum WebTemplateMode
    {
        /// <summary>
        /// Unauthenticated users
        /// </summary>
        Unauthenticated,
        /// <summary>
        /// Unauthenticated users making overridable reservations
        /// </summary>
        Request,
        /// <summary>
        /// Authenticated users making reservations
        /// </summary>
        Reserve
    }

	/// <summary>
	/// Used to classify the child types of each simple text types so the framework can better
	/// pull the proper translations
	/// </summary>
	public enum TranslationParentType : int
	{
		/// <summary>
		/// A room simple text type
		/// </summary>
		Room = 0,
		/// <summary>
		/// A building simple text type
		/// </summary>
		Building,
		/// <summary>
		/// An area simple text type
		/// </summary>
		Area,
		/// <summary>
		/// A room type simple text type
		/// </summary>
		RoomType,
		/// <summary>
		/// A setup type simple text type
		/// </summary>
		SetupType,
		/// <summary>
		/// A feature simple text type
		/// </summary>
		Feature,
		/// <summary>
		/// A floor simple type
		/// </summary>
		Floor,
		/// <summary>
		/// A floor plan diagram simple text type
		/// </summary>
		FloorPlanDiagram,
		/// <summary>
		/// A view simple type
		/// </summary>
		View,
		/// <summary>
		/// A resource simple type
		/// </summary>
		Resource,
		/// <summary>
		/// A rate schedule simple text type
		/// </summary>
		RateSchedule,
		/// <summary>
		/// A pricing plan simple text type
		/// </summary>
		PricingPlan,
		/// <summary>
		/// A rental calculation simple text type
		/// </summary>
		Calculation,
		/// <summary>
		/// An account simple text type
		/// </summary>
		Account,
		/// <summary>
		/// A PaymentType simple text type
		/// </summary>
		PaymentType,
		/// <summary>
		/// A SalesCategory simple text type
		/// </summary>
		SalesCategory,
		/// <summary>
		/// A Category simple text type
		/// </summary>
		Category,
		/// <summary>
		/// A Status sumple text type
		/// </summary>
		Status,
		/// <summary>
		/// An EventType simple text type
		/// </summary>
		EventType,
		/// <summary>
		/// A GroupType simple text type
		/// </summary>
		GroupType,
		/// <summary>
		/// An ReminderType simple text type
		/// </summary>
		ReminderType,
		/// <summary>
		/// An CommentType simple text type
		/// </summary>
		CommentType,
		/// <summary>
		/// A Message simple text type
		/// </summary>
		Message,
		/// <summary>
		/// A Holiday simple text type
		/// </summary>
		Holiday,
        /// <summary>
        /// A UserDefinedField simple text typye
        /// </summary>
        UDF,
        /// <summary>
        /// A UserDefinedFieldListValue simple text type
        /// </summary>
        UDFListValue,
        /// <summary>
        /// An ReservationSource simple text type (can be a configuration option).
        /// </summary>
        ReservationSource,
		/// <summary>
        /// An CancelReason simple text type (can be a configuration option).
		/// </summary>
		CancelReason,
        /// <summary>
        /// A process template simple text type.
        /// </summary>
        WebProcessTemplate,
        /// <summary>
        /// A web menu
        /// </summary>
        WebMenu,
        /// <summary>
        /// Web text element
        /// </summary>
        WebText,
		/// <summary>
		/// A kiosk profile
		/// </summary>
		KioskProfile,
		/// <summary>
		/// A kiosk menu
		/// </summary>
		KioskMenu
	}
	#endregion
}
namespace Obbevo.Core.Configuration {
    /// <summary>
    /// A delegate to encapsulate event handlers to be triggered by
    /// a configuration change event
    /// </summary>
    /// <param name="sender">The configuration change orginator</param>
    /// <param name="e">The configuration change information</param>
    public delegate void ConfigurationChangedEventHandler(object sender,
                                                          ConfigurationChangedEventArgs e);

    /// <summary>
    /// Describes all configuration sources in the framework
    /// </summary>
    /// <summary>
    /// A parameter that a configuration source adds to or removes from a section
    /// </summary>
    public interface IConfigurationParameter {
    }

    public interface IConfigurationSource {
        ConfigurationSection GetSection(string sectionName);
        /// <summary>
        /// Adds a configuration parameter to a configuration section
        /// </summary>
        /// <param name="saveParameter">The <see cref="IConfigurationParameter" /> to add to the section</param>
        /// <param name="sectionName">The section name</param>
        /// <param name="configurationSection">The <see cref="ConfigurationSection" /> to add the new configuration 
        /// parameter to</param>
        void Add(IConfigurationParameter saveParameter,
                 string sectionName,
                 ConfigurationSection configurationSection);
        /// <summary>
        /// Removes a configuration paramter from a configuration section
        /// </summary>
        /// <param name="removeParameter"> To remove from the section</param>
        /// <param name="sectionName">The section name</param>
        void Remove(IConfigurationParameter removeParameter, string sectionName);
        /// <summary>
        /// Wires up the configuration configuration section change event for a given section name
        /// </summary>
        /// <param name="sectionName">Configuration section name to listen for</param>
        /// <param name="handler">The handler to fire when a change occurs for the aforementioned
        /// section</param>
        void AddSectionChangeHandler(string sectionName, ConfigurationChangedEventHandler handler);
        /// <summary>
        /// Wires up the configuration configuration section change event for a given section name
        /// </summary>
        /// <param name="sectionName">Configuration section name to listen for</param>
        /// <param name="handler">The handler to remove when a change occurs for the aforementioned
        /// section</param>
        void RemoveSectionChangeHandler(string sectionName, ConfigurationChangedEventHandler handler);
    }

    /// <summary>
    /// Describes an object that has a name attribute and the way in which to
    /// access it.
    /// </summary>
    public interface IObjectWithName {
        /// <summary>
        /// The canonical 'Name' in a 'Name' attribute pair of an object inheriting
        /// IObjectWithName.
        /// </summary>
        string Name { get; }
    }
}
