// Stand-in for System.DirectoryServices.DirectoryEntry (Mono 6.8's closes its Novell.Directory.Ldap connections in a way
// that can end the process): an entry at an LDAP path (LDAP://host[:port][/dn]) whose connection, bound with the entry's
// user and password (simple bind), opens when the entry first reads the directory and closes when it is disposed.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace System.DirectoryServices
{
    [Flags]
    public enum AuthenticationTypes
    {
        None = 0,
        Secure = 1,
        Encryption = 2,
        SecureSocketsLayer = 2,
        ReadonlyServer = 4,
        Anonymous = 16,
        FastBind = 32,
        Signing = 64,
        Sealing = 128,
        Delegation = 256,
        ServerBind = 512
    }

    public class DirectoryEntry : Component
    {
        private LdapClient _connection;
        private PropertyCollection _properties;

        public DirectoryEntry(string path)
            : this(path, null, null, AuthenticationTypes.Secure)
        {
        }

        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            Path = path;
            Username = username;
            Password = password;
            AuthenticationType = authenticationType;
        }

        public string Path { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Anonymous binds without the user; the other kinds (Kerberos, NTLM, SSL, signing) are not offered: the bind is
        /// a simple one.
        /// </summary>
        public AuthenticationTypes AuthenticationType { get; set; }

        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                    RefreshCache();
                return _properties;
            }
        }

        /// <summary>
        /// Reads all the entry's attributes (binding first when the entry has not yet).
        /// </summary>
        public void RefreshCache()
        {
            RefreshCache(new string[0]);
        }

        public void RefreshCache(string[] propertyNames)
        {
            var found = Connection.Search(DistinguishedName, false, "(objectClass=*)", propertyNames, 0);
            if (found.Count == 0)
                throw new InvalidOperationException("There is no such object on the server: " + Path);
            if (_properties == null || propertyNames.Length == 0)
                _properties = new PropertyCollection();
            foreach (var attribute in found[0].Value)
                _properties[attribute.Key].Load(attribute.Key, attribute.Value);
        }

        public void Close()
        {
            if (_connection != null)
                _connection.Dispose();
            _connection = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        internal LdapClient Connection
        {
            get
            {
                if (_connection == null)
                {
                    bool anonymous = (AuthenticationType & AuthenticationTypes.Anonymous) != 0;
                    _connection = new LdapClient(Host, Port, anonymous ? null : Username, anonymous ? null : Password);
                }
                return _connection;
            }
        }

        /// <summary>
        /// The server part of the path (host[:port]) and the entry's name after it.
        /// </summary>
        internal string Server
        {
            get
            {
                string rest = Path.Substring(Path.IndexOf("//", StringComparison.Ordinal) + 2);
                int slash = rest.IndexOf('/');
                return slash < 0 ? rest : rest.Substring(0, slash);
            }
        }

        internal string DistinguishedName
        {
            get
            {
                string rest = Path.Substring(Path.IndexOf("//", StringComparison.Ordinal) + 2);
                int slash = rest.IndexOf('/');
                return slash < 0 ? string.Empty : rest.Substring(slash + 1);
            }
        }

        private string Host
        {
            get
            {
                int colon = Server.LastIndexOf(':');
                return colon < 0 ? Server : Server.Substring(0, colon);
            }
        }

        private int Port
        {
            get
            {
                int colon = Server.LastIndexOf(':');
                return colon < 0 ? 389 : int.Parse(Server.Substring(colon + 1));
            }
        }

        /// <summary>
        /// An attribute's values as the directory gives them: bytes for the binary ones (GUIDs, SIDs, token groups), text
        /// for the others.
        /// </summary>
        internal static object Value(string name, byte[] bytes)
        {
            switch (name.ToLowerInvariant())
            {
                case "objectguid":
                case "objectsid":
                case "tokengroups":
                    return bytes;
                default:
                    return Encoding.UTF8.GetString(bytes);
            }
        }
    }

    public class PropertyCollection
    {
        private readonly Dictionary<string, PropertyValueCollection> _values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                PropertyValueCollection values;
                if (!_values.TryGetValue(propertyName, out values))
                    _values[propertyName] = values = new PropertyValueCollection();
                return values;
            }
        }

        public bool Contains(string propertyName)
        {
            return _values.ContainsKey(propertyName) && _values[propertyName].Count > 0;
        }

        public ICollection PropertyNames { get { return _values.Keys; } }
    }

    public class PropertyValueCollection : CollectionBase
    {
        internal void Load(string name, List<byte[]> values)
        {
            InnerList.Clear();
            foreach (byte[] value in values)
                InnerList.Add(DirectoryEntry.Value(name, value));
        }

        public object this[int index] { get { return InnerList[index]; } }

        /// <summary>
        /// No value: null; one value: it; more: them all.
        /// </summary>
        public object Value
        {
            get { return Count == 0 ? null : Count == 1 ? InnerList[0] : InnerList.ToArray(); }
        }
    }
}
