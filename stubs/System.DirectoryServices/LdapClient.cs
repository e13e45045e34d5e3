// Stand-in for the LDAP connection under System.DirectoryServices (Mono 6.8 builds it on Novell.Directory.Ldap, whose
// connections can end the process when they close): one LDAP v3 connection (RFC 4511) over TCP that binds with a
// simple bind, searches with a string filter (RFC 4515) and unbinds, reading each answer on the calling thread.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace System.DirectoryServices
{
    internal sealed class LdapClient : IDisposable
    {
        private const int Timeout = 60000;
        private readonly TcpClient _tcp;
        private readonly Stream _stream;
        private int _messageId;

        /// <summary>
        /// Connects and binds with the name and password (none: anonymously).
        /// </summary>
        public LdapClient(string host, int port, string user, string password)
        {
            // This is plain TCP with no TLS handshake, so an LDAPS port such as 636 will not work,
            // whereas the framework class can connect over SSL.
            _tcp = new TcpClient(host, port) { ReceiveTimeout = Timeout, SendTimeout = Timeout };
            _stream = _tcp.GetStream();
            try
            {
                int id = Send(Ber.Tlv(0x60, Ber.Integer(3), Ber.OctetString(user ?? string.Empty), Ber.Tlv(0x80, Encoding.UTF8.GetBytes(password ?? string.Empty))));
                CheckResult(Receive(id, 0x61), false);
            }
            catch
            {
                _tcp.Close();
                throw;
            }
        }

        /// <summary>
        /// The entries under (or, not subtree, at) the base that match the filter, with the attributes asked for (all when
        /// none), at most sizeLimit of them (0: no limit).
        /// </summary>
        public List<KeyValuePair<string, Dictionary<string, List<byte[]>>>> Search(string baseDn, bool subtree, string filter, ICollection<string> attributes, int sizeLimit)
        {
            var names = new List<byte[]>();
            foreach (string attribute in attributes)
                names.Add(Ber.OctetString(attribute));
            int id = Send(Ber.Tlv(0x63, Ber.OctetString(baseDn), Ber.Tlv(0x0A, Ber.Number(subtree ? 2 : 0)), Ber.Tlv(0x0A, Ber.Number(0)), Ber.Integer(sizeLimit),
                Ber.Integer(0), Ber.Tlv(0x01, (byte)0), LdapFilter.Encode(filter), Ber.Tlv(0x30, names.ToArray())));
            var entries = new List<KeyValuePair<string, Dictionary<string, List<byte[]>>>>();
            while (true)
            {
                var op = Receive(id, -1);
                if (op.Key == 0x65)
                {
                    CheckResult(op, true);
                    return entries;
                }
                if (op.Key != 0x64)
                    continue; // a referral
                var entry = new Ber.Reader(op.Value);
                string dn = Encoding.UTF8.GetString(entry.Read().Value);
                var values = new Dictionary<string, List<byte[]>>(StringComparer.OrdinalIgnoreCase);
                var list = new Ber.Reader(entry.Read().Value);
                while (list.More)
                {
                    var attribute = new Ber.Reader(list.Read().Value);
                    string type = Encoding.UTF8.GetString(attribute.Read().Value);
                    var set = new Ber.Reader(attribute.Read().Value);
                    var items = new List<byte[]>();
                    while (set.More)
                        items.Add(set.Read().Value);
                    values[type] = items;
                }
                entries.Add(new KeyValuePair<string, Dictionary<string, List<byte[]>>>(dn, values));
            }
        }

        public void Dispose()
        {
            try
            {
                Send(Ber.Tlv(0x42));
            }
            catch (IOException)
            {
            }
            _tcp.Close();
        }

        private int Send(byte[] operation)
        {
            int id = ++_messageId;
            byte[] message = Ber.Tlv(0x30, Ber.Integer(id), operation);
            _stream.Write(message, 0, message.Length);
            return id;
        }

        /// <summary>
        /// The next answer to the request (tag and content of its operation), checked to be of the kind expected (-1: any).
        /// </summary>
        private KeyValuePair<int, byte[]> Receive(int id, int expected)
        {
            while (true)
            {
                var message = new Ber.Reader(Ber.ReadTlv(_stream).Value);
                int messageId = (int)Ber.ToNumber(message.Read().Value);
                var op = message.Read();
                if (messageId != id)
                    continue; // a notice of disconnection (id 0)
                if (expected >= 0 && op.Key != expected)
                    throw new COMException("Unexpected LDAP answer " + op.Key);
                return op;
            }
        }

        /// <summary>
        /// Throws for an LDAPResult that is no success (a search that hit its size limit is one).
        /// </summary>
        private static void CheckResult(KeyValuePair<int, byte[]> op, bool search)
        {
            var result = new Ber.Reader(op.Value);
            int code = (int)Ber.ToNumber(result.Read().Value);
            result.Read();
            string message = Encoding.UTF8.GetString(result.Read().Value);
            if (code != 0 && !(search && code == 4))
                throw new COMException("LDAP error " + code + (code == 49 ? " (invalid credentials)" : string.Empty) + ": " + message);
        }
    }

    /// <summary>
    /// The string filter (RFC 4515) in the encoding of a search request: and, or, not, equality, presence, substrings,
    /// greater, less and approximate, values with \XX escapes.
    /// </summary>
    internal static class LdapFilter
    {
        public static byte[] Encode(string filter)
        {
            string text = filter.Trim();
            if (!text.StartsWith("("))
                text = "(" + text + ")";
            int position = 0;
            byte[] encoded = Parse(text, ref position);
            if (position != text.Length)
                throw new ArgumentException("Invalid search filter " + filter);
            return encoded;
        }

        private static byte[] Parse(string text, ref int position)
        {
            Expect(text, ref position, '(');
            byte[] encoded;
            char kind = position < text.Length ? text[position] : ')';
            if (kind == '&' || kind == '|')
            {
                position++;
                var parts = new List<byte[]>();
                while (position < text.Length && text[position] == '(')
                    parts.Add(Parse(text, ref position));
                encoded = Ber.Tlv(kind == '&' ? 0xA0 : 0xA1, parts.ToArray());
            }
            else if (kind == '!')
            {
                position++;
                encoded = Ber.Tlv(0xA2, Parse(text, ref position));
            }
            else
            {
                int end = text.IndexOf(')', position);
                if (end < 0)
                    throw new ArgumentException("Invalid search filter " + text);
                encoded = Item(text.Substring(position, end - position));
                position = end;
            }
            Expect(text, ref position, ')');
            return encoded;
        }

        private static byte[] Item(string item)
        {
            int equals = item.IndexOf('=');
            if (equals <= 0)
                throw new ArgumentException("Invalid search filter item " + item);
            char op = item[equals - 1];
            // Extensible matches such as "(attr:rule:=value)" are not recognised. The character
            // before '=' is ':', so the tag stays equality and the attribute name keeps the
            // trailing ":rule:", whereas the framework passes the filter to the server, which
            // applies the matching rule.
            int tag = op == '~' ? 0xA8 : op == '>' ? 0xA5 : op == '<' ? 0xA6 : 0xA3;
            string attribute = item.Substring(0, tag == 0xA3 ? equals : equals - 1), value = item.Substring(equals + 1);
            if (tag == 0xA3 && value == "*")
                return Ber.Tlv(0x87, Encoding.UTF8.GetBytes(attribute));
            if (tag == 0xA3 && value.Contains("*"))
            {
                string[] pieces = value.Split('*');
                var substrings = new List<byte[]>();
                for (int i = 0; i < pieces.Length; i++)
                {
                    if (pieces[i].Length > 0)
                        substrings.Add(Ber.Tlv(i == 0 ? 0x80 : i == pieces.Length - 1 ? 0x82 : 0x81, Unescape(pieces[i])));
                }
                return Ber.Tlv(0xA4, Ber.OctetString(attribute), Ber.Tlv(0x30, substrings.ToArray()));
            }
            return Ber.Tlv(tag, Ber.OctetString(attribute), Ber.Tlv(0x04, Unescape(value)));
        }

        private static byte[] Unescape(string value)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 2 < value.Length)
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.AddRange(Encoding.UTF8.GetBytes(value[i].ToString()));
                }
            }
            return bytes.ToArray();
        }

        private static void Expect(string text, ref int position, char c)
        {
            if (position >= text.Length || text[position] != c)
                throw new ArgumentException("Invalid search filter " + text);
            position++;
        }
    }

    /// <summary>
    /// The basic encoding rules as LDAP uses them: one-byte tags, definite lengths.
    /// </summary>
    internal static class Ber
    {
        public static byte[] Tlv(int tag, params byte[][] parts)
        {
            var content = new MemoryStream();
            foreach (byte[] part in parts)
                content.Write(part, 0, part.Length);
            var tlv = new MemoryStream();
            tlv.WriteByte((byte)tag);
            long length = content.Length;
            if (length < 0x80)
            {
                tlv.WriteByte((byte)length);
            }
            else
            {
                byte[] size = Number(length);
                tlv.WriteByte((byte)(0x80 | size.Length));
                tlv.Write(size, 0, size.Length);
            }
            content.WriteTo(tlv);
            return tlv.ToArray();
        }

        public static byte[] Tlv(int tag, byte value)
        {
            return new byte[] { (byte)tag, 1, value };
        }

        public static byte[] Integer(long value)
        {
            return Tlv(0x02, Number(value));
        }

        public static byte[] OctetString(string value)
        {
            return Tlv(0x04, Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// A non-negative number, big-endian in the fewest bytes that keep it positive.
        /// </summary>
        public static byte[] Number(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)(value & 0xFF));
                value >>= 8;
            }
            while (value > 0);
            if (bytes[0] >= 0x80)
                bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        public static long ToNumber(byte[] bytes)
        {
            long value = bytes.Length > 0 && bytes[0] >= 0x80 ? -1 : 0;
            foreach (byte b in bytes)
                value = (value << 8) | b;
            return value;
        }

        public static KeyValuePair<int, byte[]> ReadTlv(Stream stream)
        {
            int tag = ReadByte(stream), length = ReadByte(stream);
            if (length >= 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | ReadByte(stream);
            }
            var content = new byte[length];
            for (int read = 0; read < length; )
            {
                int n = stream.Read(content, read, length - read);
                if (n <= 0)
                    throw new IOException("The LDAP server closed the connection");
                read += n;
            }
            return new KeyValuePair<int, byte[]>(tag, content);
        }

        private static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0)
                throw new IOException("The LDAP server closed the connection");
            return b;
        }

        /// <summary>
        /// Reads the elements of a constructed value one after the other.
        /// </summary>
        public sealed class Reader
        {
            private readonly MemoryStream _content;

            public Reader(byte[] content)
            {
                _content = new MemoryStream(content);
            }

            public bool More { get { return _content.Position < _content.Length; } }

            public KeyValuePair<int, byte[]> Read()
            {
                return ReadTlv(_content);
            }
        }
    }
}
