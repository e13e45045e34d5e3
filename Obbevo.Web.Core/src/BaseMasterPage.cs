/*
 * Collects paths of optional stylesheets and scripts into public lists for a master page, adding a
 * path only after a file or folder check under the site root, while derived masters supply the
 * help, message, control and page-option members. Page-specific names come from Global.CurrentPage
 * cut at its first dot, and stylesheet names also take the current culture's two-letter language
 * code. Nothing here calls the Register methods or renders the lists, so a derived class decides
 * when they run and reads the lists afterwards.
 */
namespace Obbevo.Web.Core
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Obbevo.Web.Text;

	/// <summary>
	/// This class is intended to be backward compatible—that is functionality
	/// that the Core library relies on is all implemented here while
	/// functionality that's overridden from <rtf>MasterPage</rtf> are not.
	/// </summary>
	public abstract class BaseMasterPage : MasterPage
	{
		public List<string> CustomCssList = new List<string>();
		public string CustomCssText = string.Empty;
		public List<string> CustomJsList = new List<string>();

		protected BaseMasterPage() : base()
		{
		}

		#region Set Help Methods

		public abstract string DefaultHelpLookupKey { get; set; }
		public abstract string PageLabel { get; set; }
		public abstract string PageLabelLookupKey { get; set; }
		public abstract void SetDefaultHelpParentValues(string key, ParentTypes parentType, int parentId);
		public abstract void SetDefaultHelpParentValues(string key, ParentTypes parentType, int parentId, bool forceLookup);
		public abstract void SetHelpTextToCenter();
		public abstract void SuppressHelpText();
		#endregion

		#region Message Functionality

		public abstract string OutMessage { get; set; }
		public abstract string OutMessageTitle { get; set; }
		/// <summary>
		/// Each read builds a new MessageToUser around this master, so nothing is kept between
		/// reads.
		/// </summary>
		public MessageToUser MessageToUser { get { return new MessageToUser(this); } }
		#endregion

		#region Controls

		public abstract ValidationSummary ErrorSummary { get; }
		public abstract ContentPlaceHolder PageContentHolder { get; }
		#endregion

		#region Page Options

		public abstract bool EnablePageOptions { get; set; }
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		protected virtual void RegisterCustomCss()
		{
			this.RegisterPageCss("Custom");

			// For Orders.aspx under an English culture this yields Orders, then Orders-en.css,
			// registered as ~/Content/Orders-en.css; a page name with no dot makes IndexOf return
			// -1 and Substring throw.
			string simplePageName = Global.CurrentPage.Substring(0, Global.CurrentPage.IndexOf("."));
			simplePageName = simplePageName + "-" + CultureInfo.CurrentCulture.TwoLetterISOLanguageName + ".css";
			this.RegisterPageCss(simplePageName);
			this.RegisterPageCss("Custom-" + CultureInfo.CurrentCulture.TwoLetterISOLanguageName + ".css");
		}

		protected virtual void RegisterCustomScripts()
		{
			string globalScriptPath = "~/CustomJs/global.js";
			if (File.Exists(Server.MapPath(globalScriptPath)))
			{
				CustomJsList.Add(globalScriptPath);
			}

			string scriptName = Global.CurrentPage.Substring(0, Global.CurrentPage.IndexOf("."));
			scriptName = "~/CustomJs/" + scriptName + ".js";
			if (File.Exists(Server.MapPath(scriptName)))
			{
				CustomJsList.Add(scriptName);
			}
		}

		protected virtual void RegisterCustomTheme()
		{
			// Only the folder's existence is checked, not Custom.css itself.
			if (Directory.Exists(Server.MapPath("~/Content/Custom")))
			{
				CustomCssList.Add("~/Content/Custom/Custom.css");
			}
		}

		public virtual void RegisterPageCss(string cssFileName)
		{
			if (string.IsNullOrEmpty(cssFileName))
			{
				return;
			}

			// The extension test ignores case, so Site.CSS is kept as is while Site becomes
			// ~/Content/Site.css.
			string fullCssFileName = (cssFileName.EndsWith(".css", true, CultureInfo.InvariantCulture) ? "~/Content/" + cssFileName : "~/Content/" + cssFileName + ".css");
			if (File.Exists(Server.MapPath(fullCssFileName)))
			{
				CustomCssList.Add(fullCssFileName);
			}
		}

		/// <summary>
		/// Escape the double quotes
		/// </summary>
		protected string EscapeQuotes(string toEscape)
		{
			if (toEscape != null)
			{
				return toEscape.Replace("\"", "\\\"").Replace("'", "\\'");
			}

			return string.Empty;
		}
	}
}
