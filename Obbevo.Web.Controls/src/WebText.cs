namespace Obbevo.Web.Controls
{
    using System;
    using Obbevo.Web.Core;
    using Obbevo.Web.Text;
    using System.Web;
    using System.Globalization;

    public class WebText : System.Web.UI.WebControls.Label
    {
        private bool _allowEmpty;
        private bool _suppressLookup;
        private string _lookupKey;
        private int _parentId;
        private int _translationId;
        private ParentTypes _parentType;
        private ITextDatabase _dbForLookup;
        private bool _isHelpText;
        private bool _centerText;
        private string _parameterKeys;
        private string _editPage;
        private bool _forceLookup;
        private string _personalizationKey = string.Empty;

        /// <summary>
        /// Determines whether to show an error when the resulting WebText is empty.
        /// </summary>
        /// <value><c>true</c> if [allow empty]; otherwise, <c>false</c>.</value>
        public bool AllowEmpty
        {
            get { return _allowEmpty; }
            set { _allowEmpty = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="WebText"/> is disabled and does not lookup database translation.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool SuppressLookup
        {
            // Design mode always counts as suppressed, so the designer never touches the database.
            get { return DesignMode || _suppressLookup; }
            set { _suppressLookup = value; }
        }

        /// <summary>
        /// Gets or sets the lookup key.
        /// </summary>
        /// <value>The lookup key.</value>
        public string LookupKey
        {
            get { return _lookupKey; }
            set { _lookupKey = value; }
        }

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>The parent id.</value>
        public int ParentId
        {
            get { return _parentId; }
            set { _parentId = value; }
        }

        /// <summary>
        /// Gets or sets the translation id.
        /// </summary>
        /// <value>The translation id.</value>
        public int TranslationId
        {
            get { return _translationId; }
            set { _translationId = value; }
        }

        /// <summary>
        /// Gets or sets the type of the parent.
        /// </summary>
        /// <value>The type of the parent.</value>
        public ParentTypes ParentType
        {
            get { return _parentType; }
            set { _parentType = value; }
        }

        /// <summary>
        /// Gets the database object to preform lookup.
        /// </summary>
        /// <value>The database object to preform lookup.</value>
        public ITextDatabase DatabaseObjectToPreformLookup
        {
            get
            {
                if (this._dbForLookup == null)
                {
                    // The cast throws if the control is hosted on a page that is not a BasePage;
                    // the result is cached only when it is non-null, so a null result is fetched
                    // again on the next read.
                    this._dbForLookup = ((BasePage)Page).TextDatabaseObject;
                }

                return _dbForLookup;
            }
        }

        /// <summary>
        /// Gets or sets the personalization key.
        /// </summary>
        /// <value>The personalization key.</value>
        public string PersonalizationKey
        {
            get { return _personalizationKey; }
            set { _personalizationKey = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is help text.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is help text; otherwise, <c>false</c>.
        /// </value>
        public bool IsHelpText
        {
            get { return _isHelpText; }
            set { _isHelpText = value; }
        }

        public bool CenterText
        {
            get { return _centerText; }
            set { _centerText = value; }
        }

        /// <summary>
        /// Gets or sets the parameters to be used in String.Format
        /// </summary>
        /// <value>The parameters.</value>
        public string ParameterKeys
        {
            get { return _parameterKeys; }
            set { _parameterKeys = value; }
        }

        public string EditPage
        {
            get { return _editPage; }
            set { _editPage = value; }
        }

        /// <summary>
        /// Uses the default edit page when EditPage is null or empty.
        /// </summary>
        private string buildEditPath()
        {
            if (string.IsNullOrEmpty(EditPage))
                return Obbevo.Web.Core.Utilities.PathToEditWebText(LookupKey, ParentId, ParentType);

            return Obbevo.Web.Core.Utilities.PathToEditWebText(EditPage, LookupKey, ParentId, ParentType);
        }

        /// <summary>
        /// If set to true the lookup will always occur regardless of SuppressLookup.
        /// </summary>
        /// <value><c>true</c> if [force lookup]; otherwise, <c>false</c>.</value>
        public bool ForceLookup
        {
            get { return _forceLookup; }
            set { _forceLookup = value; }
        }

        #region Overrides

        /// <summary>
        /// Renders as a div instead of the span used by Label, so the centerRow div and block
        /// content nest inside a block element.
        /// </summary>
        protected override System.Web.UI.HtmlTextWriterTag TagKey
        {
            get { return System.Web.UI.HtmlTextWriterTag.Div; }
        }

        public override string Text
        {
            get
            {
                // In the designer the assigned text is returned as-is, before any user or session
                // lookup.
                if (DesignMode)
                    return base.Text;

                bool inRole = false;
                //if we are not signed in, just assume they are not in role, and move on.
                if (Utilities.CurrentUser != null)
                {
                    inRole = Utilities.CurrentUser.IsInRole("admin");
                }

                // Lookup runs when no text was set and lookup is not suppressed, or whenever
                // ForceLookup is true; ForceLookup also overrides any text already assigned and
                // design mode.
                if ((string.IsNullOrEmpty(base.Text) && !SuppressLookup) || ForceLookup)
                {

                    // A missing text database fails loudly here instead of rendering an empty
                    // label.
                    if (DatabaseObjectToPreformLookup == null)
                        throw new ArgumentException(Resources.NoDatabaseObjectSupplied);

                    var txts = new WebTextCollection
                    {
                        AllowEmpty = AllowEmpty,
                        DatabaseObject = DatabaseObjectToPreformLookup
                    };

                    var result = txts.GetByLookupKey(LookupKey, ParentId, ParentType, TranslationId);

                    // Parameters are filled into the looked-up text here, before any edit link or
                    // centering markup wraps it.
                    var parsedText = Obbevo.Core.Utilities.SafeStringFormat(result.Text, Utilities.buildParametersFromKeys(ParameterKeys, this));

                    // The edit link needs both the admin role and the EditWebText session flag; if
                    // the current user is null the role check is skipped and inRole stays false.
                    var shouldShowEdit = inRole && Obbevo.Core.Utilities.GetBool(HttpContext.Current.Session["EditWebText"]);

                    // Without a lookup key the edit link is left out, so an empty key never
                    // reaches the data attributes.
                    if (shouldShowEdit && !string.IsNullOrEmpty(LookupKey))
                    {
                        // The key, parent type and parent id are written unescaped into
                        // single-quoted attributes, so a key holding a quote or angle bracket
                        // changes the markup.
                        var htmlAttributes = string.Format("data-helpTextKey='{0}' data-parenttype='{1}' data-parentid='{2}'", LookupKey, ParentType.ToString(), ParentId.ToString());

                        if (CenterText)
                        {
                            // Format slots: 0 is the href, 1 the edit caption, 2 the parsed text
                            // and 3 the data attributes; the slot order must match the argument
                            // order.
                            return string.Format(CultureInfo.InvariantCulture, "<div class=\"centerRow\"> <a href=\"{0}\" class=\"HelpTextEditLink\" {3}>{1}</a>&nbsp;{2}</div>", buildEditPath(), Resources.Edit, parsedText, htmlAttributes);
                        }

                        return string.Format(CultureInfo.InvariantCulture, "<a href=\"{0}\" class=\"HelpTextEditLink\" {3}>{1}</a>&nbsp;{2}", buildEditPath(), Resources.Edit, parsedText, htmlAttributes);
                    }

                    if (CenterText)
                    {
                        return string.Format(CultureInfo.InvariantCulture, "<div class=\"centerRow\">{0}</div>", parsedText);
                    }

                    return parsedText;
                }


                // Reached when text was assigned or lookup is suppressed without ForceLookup.
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        #endregion


    }
}
