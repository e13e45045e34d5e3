// Stand-in for System.DirectoryServices.DirectorySearcher and its results (see DirectoryEntry.cs for why): a subtree
// search under the search root, on the root's connection, giving each entry's path (adspath) and attributes, their
// names in lower case as the Windows implementation gives them.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace System.DirectoryServices
{
    public class DirectorySearcher : Component
    {
        private readonly StringCollection _propertiesToLoad = new StringCollection();

        public DirectorySearcher(DirectoryEntry searchRoot)
            : this(searchRoot, null, null)
        {
        }

        public DirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
        {
            SearchRoot = searchRoot;
            Filter = filter ?? "(objectClass=*)";
            if (propertiesToLoad != null)
                _propertiesToLoad.AddRange(propertiesToLoad);
        }

        public DirectoryEntry SearchRoot { get; set; }

        public string Filter { get; set; }

        public StringCollection PropertiesToLoad { get { return _propertiesToLoad; } }

        /// <summary>
        /// At most this many results (0: as many as the server gives).
        /// </summary>
        public int SizeLimit { get; set; }

        public SearchResult FindOne()
        {
            var results = Find(1);
            return results.Count == 0 ? null : results[0];
        }

        public SearchResultCollection FindAll()
        {
            return Find(SizeLimit);
        }

        private SearchResultCollection Find(int sizeLimit)
        {
            var names = new List<string>();
            foreach (string name in _propertiesToLoad)
                names.Add(name);
            var results = new SearchResultCollection();
            string server = SearchRoot.Path.Substring(0, SearchRoot.Path.IndexOf("//", StringComparison.Ordinal) + 2) + SearchRoot.Server + "/";
            // Every result is read at once, before FindAll or FindOne returns, and the scope is
            // always subtree, whereas the framework class reads results lazily while they are
            // enumerated and honours SearchScope.
            foreach (var entry in SearchRoot.Connection.Search(SearchRoot.DistinguishedName, true, Filter, names, sizeLimit))
                results.Add(new SearchResult(SearchRoot, server + entry.Key, entry.Value));
            return results;
        }
    }

    public class SearchResult
    {
        private readonly DirectoryEntry _searchRoot;

        internal SearchResult(DirectoryEntry searchRoot, string path, Dictionary<string, List<byte[]>> attributes)
        {
            _searchRoot = searchRoot;
            Path = path;
            Properties = new ResultPropertyCollection();
            Properties.Add("adspath", new object[] { path });
            foreach (var attribute in attributes)
                Properties.Add(attribute.Key, attribute.Value.ConvertAll(value => DirectoryEntry.Value(attribute.Key, value)).ToArray());
        }

        public string Path { get; private set; }

        public ResultPropertyCollection Properties { get; private set; }

        /// <summary>
        /// The entry found, with the search root's user and password.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(Path, _searchRoot.Username, _searchRoot.Password, _searchRoot.AuthenticationType);
        }
    }

    public class ResultPropertyCollection : DictionaryBase
    {
        internal void Add(string name, object[] values)
        {
            Dictionary[name.ToLowerInvariant()] = new ResultPropertyValueCollection(values);
        }

        /// <summary>
        /// The values of the property (none when the entry has no such property).
        /// </summary>
        public ResultPropertyValueCollection this[string name]
        {
            get { return (ResultPropertyValueCollection)Dictionary[name.ToLowerInvariant()] ?? new ResultPropertyValueCollection(new object[0]); }
        }

        public ICollection PropertyNames { get { return Dictionary.Keys; } }

        public bool Contains(string propertyName)
        {
            return Dictionary.Contains(propertyName.ToLowerInvariant());
        }
    }

    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(object[] values)
        {
            InnerList.AddRange(values);
        }

        public object this[int index] { get { return InnerList[index]; } }
    }

    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal void Add(SearchResult result)
        {
            InnerList.Add(result);
        }

        public SearchResult this[int index] { get { return (SearchResult)InnerList[index]; } }

        /// <summary>
        /// The body is empty because Find has already read every result into memory, whereas the
        /// framework class frees the unmanaged search handle it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
