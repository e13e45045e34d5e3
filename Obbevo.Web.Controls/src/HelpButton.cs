/*
 * Renders a help icon link whose text comes from a text database. OnPreRender calls Bind, which
 * sets the icon's CSS class and data attributes. Bind then looks up the help text for the key,
 * parent id, parent type and translation id through the page's text database. When editing is off
 * and that text is empty, Bind sets a flag that makes Render write nothing.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Obbevo.Core;
using Obbevo.Configuration;
using Obbevo.Web.Core;
using Obbevo.Web.Text;

namespace Obbevo.Web.Controls
{
	public class HelpButton : HyperLink
	{
		string _lookupKey;
		int _parentId;
		ParentTypes _parentType;
		/// <summary>
		/// Filled on first read of DatabaseObjectToPreformLookup from the host page, which must be
		/// a BasePage or the cast throws InvalidCastException.
		/// </summary>
		ITextDatabase _dbForLookup = null;
		int _translationId;
		bool _noHelpText;


		public string LookupKey
		{
			get{ return _lookupKey; }
			set{ _lookupKey = value; }
		}

		public int ParentId
		{
			get{ return _parentId; }
			set{ _parentId = value; }
		}

		public ParentTypes ParentType
		{
			get{ return _parentType; }
			set{ _parentType = value; }
		}

		public ITextDatabase DatabaseObjectToPreformLookup
		{
			get
			{
				if(_dbForLookup == null)
				{
					BasePage _page = (BasePage)this.Page;
					_dbForLookup = _page.TextDatabaseObject;
				}
				return _dbForLookup;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}


		/// <summary>
		/// Runs from OnPreRender, so _noHelpText is settled before Render reads it.
		/// </summary>
		public void Bind()
		{
			this.CssClass = "fa fa-question-circle help-text-icon";			
			this.Attributes.Add("data-helpTextKey", LookupKey);
			this.Attributes.Add("data-parenttype", ParentType.ToString());
			this.Attributes.Add("data-parentid", ParentId.ToString());

			// The data attributes are already added by the time this throws.
			if(DatabaseObjectToPreformLookup == null)
				throw new ArgumentException(Resources.NoDatabaseObjectSupplied);

			WebTextCollection webTextCol = new WebTextCollection();
			webTextCol.DatabaseObject = DatabaseObjectToPreformLookup;
			// Reset first so that a repeated Bind on the same instance starts out visible.
			_noHelpText = false;
			
			// When the session's EditWebText flag reads true, the && skips the lookup and the icon
			// stays visible even with no text.
			if(!Obbevo.Core.Utilities.GetBool(HttpContext.Current.Session["EditWebText"]) 
				&& string.IsNullOrEmpty(webTextCol.GetByLookupKey(LookupKey, ParentId, ParentType, TranslationId).Text))
			{
				_noHelpText = true;
			}
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// A suppressed icon writes no markup at all, not even an empty anchor.
			if(!_noHelpText)
				base.Render(writer);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			Bind();
		}

		public int TranslationId 
		{
			get { return _translationId; }
			set { _translationId = value; }
		}
	}
}
