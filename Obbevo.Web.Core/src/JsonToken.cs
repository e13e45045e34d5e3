namespace Obbevo.Web.Core
{
	/// <summary>
	/// Represents the current token being parsed from the source.
	/// </summary>
	public enum JsonToken
	{
		/// <summary>
		/// The type that signifies no token has been read.
		/// </summary>
		None,
		/// <summary>
		/// The token that signifies the beginning of a JSON object.
		/// </summary>
		StartObject,
		/// <summary>
		/// The token that signifies the beginning of an JSON array.
		/// </summary>
		StartArray,
		/// <summary>
		/// The token that signifies the name (key) associated with the next value to be read.
		/// </summary>
		PropertyName,
		/// <summary>
		/// The token that signifies a comment within the JSON string.
		/// </summary>
		Comment,
		/// <summary>
		/// The token that signifies an Int32 value.
		/// </summary>
		Integer,
		/// <summary>
		/// The token that signifies a floating point value.
		/// </summary>
		Float,
		/// <summary>
		/// The token that signifies a string value.
		/// </summary>
		String,
		/// <summary>
		/// The token that signifies a boolean value.
		/// </summary>
		Boolean,
		/// <summary>
		/// The token that signifies a Null value.
		/// </summary>
		Null,
		/// <summary>
		/// The token that signifies an Undefined value.
		/// </summary>
		Undefined,
		/// <summary>
		/// The token that signifies the end of an JSON object.
		/// </summary>
		EndObject,
		/// <summary>
		/// The token that signifies the end of a JSON array.
		/// </summary>
		EndArray,
		/// <summary>
		/// The token that signifies a JSON constructor.
		/// </summary>
		Constructor,
		/// <summary>
		/// The token that signifies a date (via the Date or ISO constructors).
		/// </summary>
		Date
	}

	internal enum JsonType
	{
		Object,
		Array,
		None
	}
}
