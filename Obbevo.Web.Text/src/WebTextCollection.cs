using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Obbevo.Data;

namespace Obbevo.Web.Text {
    /// <summary>
    /// Container for a collection of text items
    /// </summary>
    public class WebTextCollection {
        #region Members

        private static readonly object _lock = new object();
        /// <summary>
        /// The outer key is the connection name. The inner key is the lowercased lookup key, and
        /// each list holds every parent and culture variant of that key.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, WebTextList>> _webTextLists;

        static WebTextCollection() {
            _webTextLists = new Dictionary<string, Dictionary<string, WebTextList>>(17);
        }

        private ITextDatabase _dbObject;
        private bool _allowEmpty;

        #endregion

        #region Constructors

        /// <summary>
        /// root n/a constructor
        /// </summary>
        public WebTextCollection() {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Keeps one cache per database connection name, so sites on different databases never see
        /// each other's text.
        /// </summary>
        private static Dictionary<string, WebTextList> internalList {
            get {
                string connection = DatabaseFactory.DatabaseConnectionName;
                if (!_webTextLists.ContainsKey(connection)) {
                    lock (_lock) { 
                        if (!_webTextLists.ContainsKey(connection)) {
                            _webTextLists.Add(connection, new Dictionary<string, WebTextList>());
                        }
                    }
                }

                return _webTextLists[connection];
            }
        }

        /// <summary>
        /// root - Initializes a new instance of the <see cref="WebTextCollection"/> class. Data object constructor
        /// </summary>
        /// <param name="databaseObject">The database object.</param>
        /// <param name="loadItems">if set to <c>true</c> [load items].</param>
        public WebTextCollection(ITextDatabase databaseObject, bool loadItems) {
            // Leaves any existing cache for this connection in place. The cache is only reloaded
            // from the database when loadItems is true.
            createInternalList(false);
            _dbObject = databaseObject;
            if (loadItems) {
                loadInternalList(DatabaseObject.GetAllWebTextItems);
            }
        }

		/// <summary>
		/// root - Initializes a new instance of the <see cref="WebTextCollection"/> class. DataTable constructor
		/// </summary>
		/// <param name="webTextItems">The web text items.</param>
		public WebTextCollection(DataTable webTextItems) {
            // Replaces the whole cache for the current connection with the rows of the given
            // table.
            createInternalList(true);
            loadInternalList(webTextItems);
        }

        private static void createInternalList(bool emptyIfExists) {
            lock (_lock) { 
                if (emptyIfExists) {
                internalList.Clear();
            }
        }
        }

        private static void loadInternalList(DataTable webTextItems) {
            // Clears the list first so a reload replaces items rather than appending duplicates.
            // Keys are lowercased, so "Title" and "TITLE" land in the same list.
            createInternalList(true);
            lock (_lock) {
                foreach (DataRow dr in webTextItems.Rows) {
                    WebText item = new WebText(dr);
                    string lookupKey = item.LookupKey.ToLowerInvariant();
                    if (!internalList.ContainsKey(lookupKey)) {
                        internalList.Add(lookupKey, new WebTextList());
                    }

                    internalList[lookupKey].Add(item);
                }
            }
        }

        /// <summary>
        /// Gets a WebText type by the lookup key.
        /// </summary>
        /// <param name="lookupKey"></param>
        /// <param name="parentId"></param>
        /// <param name="translationId"></param>
        /// <returns></returns>
        public WebText GetByLookupKey(string lookupKey, int parentId, int translationId) {
            return GetByLookupKey(lookupKey, parentId, ParentTypes.None, translationId);
        }

        /// <summary>
        /// Gets a web text item from the list by the lookup key
        /// </summary>
        /// <param name="parentType"></param>
        /// <param name="lookupKey"></param>
        /// <param name="parentId"></param>
        /// <param name="translationId"></param>
        /// <returns></returns>
        public WebText GetByLookupKey(string lookupKey, int parentId, ParentTypes parentType, int translationId) {
            WebText item = null;
            if (!string.IsNullOrEmpty(lookupKey)) {
                // ensure the lookupKey is lowercase
                lookupKey = lookupKey.ToLowerInvariant();
                createInternalList(false);
                // An empty cache is loaded lazily on first lookup, which requires DatabaseObject
                // to be set.
                if (internalList.Count == 0) {
                    loadInternalList(DatabaseObject.GetAllWebTextItems);
                }
                WebText[] textItems;
                WebTextList list;
                // The list is copied while the lock is held, so the fallback search below reads a
                // stable snapshot while another thread reloads.
                lock (_lock) { textItems = internalList.TryGetValue(lookupKey, out list) ? list.ToArray() : new WebText[0]; }
                // Fallback order, for example with culture "de-de": the given parent in de-de,
                // then that parent in en-us, then the parentless default in de-de, then the
                // parentless default in en-us.
                item = getItemFromCollection(textItems, parentId, parentType, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                if (item == null) {
                    // next: check if the text is in the default - this will be in english, so just return it.
                    item = getItemFromCollection(textItems, parentId, parentType, "en-us");
                }
                if (item == null) {
                    // still no text item in the current culture or english; check the default textitems with no parent: in the culture
                    item = getItemFromCollection(textItems, 0, ParentTypes.None, System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                }
                if (item == null) {
                    // final check: is it in the default textitem in english? 
                    item = getItemFromCollection(textItems, 0, ParentTypes.None, "en-us");
                }
            }
            if (item == null) {
                if (!AllowEmpty) {
                    // A null or empty key also ends up here, because the search is skipped and
                    // item stays null.
                    throw new ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture, "No web text item found with lookupkey: {0} and parentId: {1}", lookupKey, parentId));
                } else {
				    // The empty item has Text "", culture "en-us" and ParentId 0.
				    return new WebText();
			    }
            } else {
                return item;
            }
        }

        private static WebText getItemFromCollection(WebText[] items, int parentId, ParentTypes parentType, string culture) {
            foreach (WebText item in items) {
                // The first match wins, so when several rows match, row order from the data source
                // decides. The culture compare ignores case, so "EN-US" matches "en-us".
                if (item.ParentId == parentId && item.ParentType == parentType && StringComparer.OrdinalIgnoreCase.Compare(item.Culture, culture) == 0) {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the list of webtext items.
        /// </summary>
        public static void ClearList() {
            createInternalList(true);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the database object.
        /// </summary>
        /// <value>The database object.</value>
        public ITextDatabase DatabaseObject {
            get {
                return _dbObject;
            }
            set {
                _dbObject = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow empty].
        /// </summary>
        /// <value><c>true</c> if [allow empty]; otherwise, <c>false</c>.</value>
        public bool AllowEmpty {
            get {
                return _allowEmpty;
            }
            set {
                _allowEmpty = value;
            }
        }
        #endregion
    }
}
