using System;
using System.Data;
using Obbevo.Core;

namespace Obbevo.Web.Text {
    /// <summary>
    /// Container for a text item
    /// </summary>
    public class WebText : IComparable<WebText> {
        #region Members

        private ParentTypes _parentType;
        private int _parentId;
        private int _translationId;
        private string _lookupKey;
        private string _description;
        /// <summary>
        /// Starts as an empty string, so an item built with the parameterless constructor returns
        /// "" for Text rather than null.
        /// </summary>
        private string _text = string.Empty;
        /// <summary>
        /// Defaults to "en-us", the same culture the collection falls back to. The empty item
        /// handed out when AllowEmpty is set therefore reports English.
        /// </summary>
        private string _culture = "en-us";

        #endregion

        #region Constructors
        /// <summary>
        /// root n/a constructor
        /// </summary>
        public WebText() {
        }

        /// <summary>
        /// Datarow constructor
        /// </summary>
        /// <param name="row"></param>
        public WebText(DataRow row) {
            // Rejects a null row before any column is read.
            if (row == null) {
                throw new ArgumentNullException("row", Resources.DataRowCantBeNull);
            }

            // The row must carry the columns ParentTypeId, ParentId, LookupKey, Description, Text,
            // TranslationId and Culture. Culture can only be set here or through the full
            // constructor, because the property has no setter.
            loadTextItem((ParentTypes)Utilities.GetInt(row["ParentTypeId"]), Utilities.GetInt(row["ParentId"]), row["LookupKey"].ToString(), row["Description"].ToString(), row["Text"].ToString(), Utilities.GetInt(row["TranslationId"]), row["Culture"].ToString());
        }

        /// <summary>
        /// Shared by both loading constructors. Culture is written straight to the field because
        /// the Culture property is read-only.
        /// </summary>
        private void loadTextItem(ParentTypes parentType, int parentId, string lookupKey, string description, string text, int translationId, string culture) {
            ParentType = parentType;
            ParentId = parentId;
            LookupKey = lookupKey;
            Description = description;
            Text = text;
            TranslationId = translationId;
            _culture = culture;
        }

        /// <summary>
        /// Text constructor
        /// </summary>
        /// <param name="parentType"></param>
        /// <param name="parentId"></param>
        /// <param name="lookupKey"></param>
        /// <param name="description"></param>
        /// <param name="text"></param>
        /// <param name="translationId"></param>
        /// <param name="culture"></param>
        public WebText(ParentTypes parentType, int parentId, string lookupKey, string description, string text, int translationId, string culture) {
            loadTextItem(parentType, parentId, lookupKey, description, text, translationId, culture);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the type of the parent.
        /// </summary>
        /// <value>The type of the parent.</value>
        public ParentTypes ParentType {
            get {
                return _parentType;
            }

            set {
                _parentType = value;
            }
        }

        /// <summary>
        /// Gets or sets the parent id.
        /// </summary>
        /// <value>The parent id.</value>
        public int ParentId {
            get {
                return _parentId;
            }

            set {
                _parentId = value;
            }
        }

        /// <summary>
        /// Gets or sets the translation id.
        /// </summary>
        /// <value>The translation id.</value>
        public int TranslationId {
            get {
                return _translationId;
            }

            set {
                _translationId = value;
            }
        }

        /// <summary>
        /// Gets or sets the lookup key.
        /// </summary>
        /// <value>The lookup key.</value>
        public string LookupKey {
            get {
                return _lookupKey;
            }

            set {
                _lookupKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description {
            get {
                return _description;
            }

            set {
                _description = value;
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text {
            get {
                return _text;
            }

            set {
                _text = value;
            }
        }

        /// <summary>
        /// Gets the culture.
        /// </summary>
        public string Culture {
            get {
                return _culture;
            }
        }
        #endregion

        #region IComparable<WebText> Members

        /// <summary>
        /// Compares the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public int CompareTo(WebText other) {
            // A null argument throws instead of sorting first, so lists that contain null entries
            // cannot be sorted.
            if (other == null) {
                throw new ArgumentException(Resources.OtherCantBeNull, "other");
            }

            // The ordinal comparison is case-sensitive, so "Title" sorts before "title". The
            // collection keys items by lowercased key, so the two would share one cache entry but
            // still compare as unequal here.
            return StringComparer.Ordinal.Compare(LookupKey, other.LookupKey);
        }

        #endregion
    }
}
