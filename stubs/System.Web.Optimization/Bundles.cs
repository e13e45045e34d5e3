// Stand-in for Microsoft ASP.NET Web Optimization (System.Web.Optimization), which NuGet does not serve here:
// bundles registered by BundleConfig, rendered unbundled as one <script>/<link> tag per file an include matches.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<string> _includes = new List<string>();

        public Bundle(string virtualPath)
        {
            Path = virtualPath;
        }

        public string Path { get; private set; }

        internal virtual string Extension { get { return null; } }

        public Bundle Include(params string[] virtualPaths)
        {
            _includes.AddRange(virtualPaths);
            return this;
        }

        // The files each include names, in include order: {version} stands for a version number and * for
        // any text; a .min file is taken only where its plain twin does not match.
        internal IEnumerable<string> Files()
        {
            var files = new List<string>();
            foreach (string include in _includes)
            {
                int slash = include.LastIndexOf('/');
                string folder = include.Substring(0, slash + 1);
                string physical = HostingEnvironment.MapPath(folder);
                if (physical == null || !Directory.Exists(physical))
                    continue;

                var pattern = new Regex("^" + Regex.Escape(include.Substring(slash + 1)).Replace(@"\{version}", @"\d+(?:\.\d+)*").Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
                var names = Directory.GetFiles(physical).Select(System.IO.Path.GetFileName)
                    .Where(n => (Extension == null || n.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
                        && !n.EndsWith("-vsdoc.js", StringComparison.OrdinalIgnoreCase) && !n.EndsWith(".intellisense.js", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
                foreach (string name in names)
                {
                    string plain = Regex.Replace(name, @"\.min(\.[^.]+)$", "$1", RegexOptions.IgnoreCase);
                    bool plainMatches = plain != name && pattern.IsMatch(plain);
                    if (plainMatches && names.Contains(plain, StringComparer.OrdinalIgnoreCase))
                        continue;
                    if ((pattern.IsMatch(name) || plainMatches) && !files.Contains(folder + name, StringComparer.OrdinalIgnoreCase))
                        files.Add(folder + name);
                }
            }
            return files;
        }

        /// <summary>
        /// Every bundle renders here as one tag per matched file, even with optimizations on. The
        /// library instead renders, when optimizations are on, a single tag for the bundle URL with
        /// a version hash and serves the files combined and minified.
        /// </summary>
        internal static IHtmlString Render(string tagFormat, string[] paths)
        {
            var html = new StringBuilder();
            foreach (string path in paths)
            {
                Bundle bundle = BundleTable.Bundles.FirstOrDefault(b => string.Equals(b.Path, path, StringComparison.OrdinalIgnoreCase));
                foreach (string file in bundle != null ? bundle.Files() : new[] { path })
                {
                    html.AppendFormat(tagFormat, HttpUtility.HtmlAttributeEncode(file.StartsWith("~", StringComparison.Ordinal) ? VirtualPathUtility.ToAbsolute(file) : file));
                    html.AppendLine();
                }
            }
            return new HtmlString(html.ToString());
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }

        internal override string Extension { get { return ".js"; } }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }

        internal override string Extension { get { return ".css"; } }
    }

    public class BundleCollection : Collection<Bundle>
    {
    }

    public static class BundleTable
    {
        private static readonly BundleCollection _bundles = new BundleCollection();

        public static BundleCollection Bundles { get { return _bundles; } }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Bundle.Render("<script src=\"{0}\"></script>", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return Bundle.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
        }
    }
}
