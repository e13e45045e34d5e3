/*
 * Static helpers shared by the controls. They bind a grid and add its row count to the first
 * header, and add required-field validators and asterisk labels. They also join CSS classes and
 * resolve parameter values or visibility through the page's ParameterObject.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;
using Obbevo.Security;
using Obbevo.Core.Configuration;
using Obbevo.Configuration;
using Obbevo.Web.Core;

namespace Obbevo.Web.Controls
{
	/// <summary>
	/// library functions
	/// </summary>
	public class Utilities
	{
		/// <summary>
		/// Private so the class cannot be instantiated.
		/// </summary>
		private Utilities()
		{
		}

		public const char ClientNameSeparator = '$';

		/// <summary>
		/// Load up a grid and add the row count to the first column header.
		/// </summary>
		public static void SetBindingForGrid(ObbevoGridView grid,string sortColumn,string sortDirection,DataView data)
		{
			grid.CurrentSortColumn	= sortColumn;
			grid.CurrentSortDirection = sortDirection;
			grid.DataSource			= data;
			DataControlField dataControlField = grid.Columns[0];
			// Appends the count to the existing header text, so "Name" with 12 rows becomes "Name
			// (12)"; the grid must have at least one column.
			dataControlField.HeaderText = dataControlField.HeaderText + 
				" (" + data.Count.ToString(CultureInfo.CurrentCulture) + ")";
		}

		internal static ObbevoPrincipal CurrentUser
		{
			get
			{
				// Null when the thread's principal is not an ObbevoPrincipal.
				return Thread.CurrentPrincipal as ObbevoPrincipal;
			}
		}


		internal static void AddRequiredValidator(ControlCollection cc,string errorMessage,string controlId)
		{
			RequiredFieldValidator rv = new RequiredFieldValidator();
			rv.ControlToValidate = controlId;        
			rv.ErrorMessage = errorMessage;
			rv.Text = Resources.Asterisk;
			rv.Display = ValidatorDisplay.None;

			cc.Add(rv);
		}

		internal static void AddRequiredLabel(ControlCollection cc,bool isRequired)
		{
			if(isRequired)
			{
				Label rl = new Label();
				rl.Text = Resources.Asterisk;
				rl.CssClass = "requiredAsterisk";
				cc.Add(rl);
			}
		}


		internal static string buildCss(string colorCss,string sizeCss)
		{
			// ("red","big") gives "red big", ("","big") gives "big", ("red",null) gives "red";
			// with both empty it returns sizeCss as given.
			string css = null;
			
			if((!string.IsNullOrEmpty(colorCss)))
				css = colorCss;

			if(string.IsNullOrEmpty(css))
				css = sizeCss;
			else
				css = ((string.IsNullOrEmpty(sizeCss)) ? css : css + " " + sizeCss);

			return css;
		}
			
		internal static object [] buildParametersFromKeys(string parameterKeys,IParameters parameterObject)
		{
			if(parameterKeys == null)
				parameterKeys = "";

			// Keys are not trimmed, so "a, b" looks up " b"; a null or empty string gives one
			// empty key, and each missing key yields "".
			string [] k = parameterKeys.Split(',');

			object [] p = new object[k.Length];

			for(int i = 0;i < k.Length;i++)
			{				
				p[i] = parameterObject.GetString(k[i],"");					
			}

			return p;
		}


		internal static object [] buildParametersFromKeys(string parameterKeys,Control forControl)
		{
			// Null or empty keys give an empty array; otherwise the control's page must be a
			// BasePage.
			if(!string.IsNullOrEmpty(parameterKeys))
			{
				return 
					Utilities.buildParametersFromKeys(parameterKeys,((BasePage)forControl.Page).ParameterObject);
			}

			return new object[0];
		}

		internal static bool GetVisibilityFromParameter(string parameterKey,Control forControl)
		{
			return Utilities.GetVisibilityFromParameter(parameterKey,((BasePage)forControl.Page).ParameterObject);
		}

		internal static bool GetVisibilityFromParameter(string parameterKey,IParameters parameterObject)
		{
			// A null key means visible, and a key with no stored value defaults to true.
			if(parameterKey == null)
				return true;
			else
				return parameterObject.GetBool(parameterKey,true);
		}
	}
}
