namespace Obbevo.Web.Core
{
	using System;
	using System.Globalization;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Web.UI;
	using Obbevo.ExceptionHandling;

	/// <summary>
	/// This assumes of course your Javascript checks .isError for true first, 
	/// followed by whatever the name of the appended item was in Javascript,
	/// e.g., response.someOtherJsonValue.
	/// </summary>
	public class JsonBuilder
	{
		private StringBuilder _json = new StringBuilder();

		public JsonBuilder()
		{
			_json.Append("{");
		}

		public JsonBuilder(bool successful)
			: this()
		{
			this.Append("success", successful);
		}

		public void Append(string key, bool value)
		{
			this.Append(key, value ? 1 : 0);
		}

		public void Append(string key, int value)
		{
			this.Append(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public void Append(string key, Control controlToRenderContents)
		{
			this.Append(key, renderControlWithoutWhitespace(controlToRenderContents));
		}

		private static string renderControlWithoutWhitespace(Control controlToRender)
		{
			// get the rendering html...
			string outerHtml = BasePage.RenderContentsOfControl(controlToRender);

			// strip out all the whitespace used for readability
			Regex rx = new Regex(@">[ \t\r\n\v\f]*<");
			return rx.Replace(outerHtml, "><");
		}

		/// <summary>
		/// Adds the client idto the json dictionary.  The json key is control id.
		/// </summary>
		/// <param name="control">The control.</param>
		public void AppendClientId(Control control)
		{
			this.Append(control.ID, control.ClientID);
		}

		public void Append(string key, string value)
		{
			string format = (_json[_json.Length - 1] == '"' ? ",{0}:{1}" : "{0}:{1}");
			_json.AppendFormat(format, Utilities.JsonString(key), Utilities.JsonString(value));
		}

		public override string ToString()
		{
			if (_json[_json.Length - 1] != '}')
			{
				_json.Append("}");
			}
			return _json.ToString();
		}

		public static string ToTimeoutString(string localizedMessage)
		{
			JsonBuilder sb = new JsonBuilder(false);
			sb.Append("sendToPage", "Logout.aspx");
			sb.Append("msg", localizedMessage);
			return sb.ToString();
		}

		public static string ToErrorString(string localizedMessage)
		{
			JsonBuilder sb = new JsonBuilder(false);
			sb.Append("isError", true);
			sb.Append("errorMsg", localizedMessage);
			return sb.ToString();
		}

		public static string ToSimpleMessageString(bool success, string localizedMessage)
		{
			JsonBuilder sb = new JsonBuilder(success);
			sb.Append("msg", localizedMessage);
			return sb.ToString();
		}
	}
}
