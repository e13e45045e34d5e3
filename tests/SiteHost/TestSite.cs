// Serves a copy of Obbevo.Ems.Web.Sites.VirtualEms/site (built, with the database set up) through start-site.sh on its own
// ports and run folder; licensed copies get LicensedStateModule in their bin and web.config.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Obbevo.Tests.SiteHost
{
    public class TestSite : IDisposable
    {
        /// <summary>
        /// The password of the tests' web users (sWebUser keeps it as TestData.Password).
        /// </summary>
        public const string Password = "Sesame#42";

        private readonly string _root;
        private readonly string _folder;
        private readonly int _port;
        private readonly int _fastCgiPort;

        /// <param name="licensedCounts">the licence's allowed web users and web templates (HasReserveLicense needs both above 0)</param>
        public TestSite(int port, bool licensed, string licensedKeys = null, int licensedCounts = 0)
        {
            _port = port;
            _fastCgiPort = port + 1000;
            _root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(_root, "start-site.sh")))
                _root = Path.GetDirectoryName(_root.TrimEnd('/'));
            _folder = Path.Combine(Path.GetTempPath(), "obbevo-testsite-" + port);
            Stop();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
            CopyFolder(Path.Combine(_root, "Obbevo.Ems.Web.Sites.VirtualEms", "site"), SiteFolder);

            string webConfig = Path.Combine(SiteFolder, "web.config");
            string config = File.ReadAllText(webConfig).Replace("/tmp/obbevo-site", _folder);
            if (licensed)
            {
                string module = typeof(LicensedStateModule).Assembly.Location;
                File.Copy(module, Path.Combine(SiteFolder, "bin", Path.GetFileName(module)), true);
                config = config.Replace("</httpModules>",
                    "  <add name=\"LicensedStateModule\" type=\"" + typeof(LicensedStateModule).AssemblyQualifiedName + "\" />\n    </httpModules>");
            }
            if (licensedKeys != null)
                config = WithLicenseFeatures(config, licensedKeys);
            if (licensedCounts > 0)
                config = config.Replace("<appSettings>", "<appSettings>\n    <add key=\"TestLicensedCounts\" value=\"" + licensedCounts + "\" />");
            File.WriteAllText(webConfig, config);

            Start();
        }

        private void Start()
        {
            string output = Run("--no-build");
            if (!output.Contains("answered 200") && !output.Contains("answered 302"))
                throw new InvalidOperationException("The test site did not start: " + output);
        }

        public string SiteFolder { get { return Path.Combine(_folder, "site"); } }

        /// <summary>
        /// Names the licence features LicensedStateModule grants the running copy (TestLicensedKeys in its web.config) and restarts it.
        /// </summary>
        public void LicenseFeatures(string keys)
        {
            string webConfig = Path.Combine(SiteFolder, "web.config");
            File.WriteAllText(webConfig, WithLicenseFeatures(File.ReadAllText(webConfig), keys));
            // A fresh server rather than the application's own restart on the change, which can leave a request hanging.
            Start();
        }

        private static string WithLicenseFeatures(string config, string keys)
        {
            return config.Replace("<appSettings>", "<appSettings>\n    <add key=\"TestLicensedKeys\" value=\"" + keys + "\" />");
        }

        /// <summary>
        /// What the site has logged (its LogFileDirectory is in the copy's folder).
        /// </summary>
        public string LoggedErrors
        {
            get
            {
                string logs = Path.Combine(_folder, "LogFiles");
                return Directory.Exists(logs) ? string.Concat(Array.ConvertAll(Directory.GetFiles(logs), File.ReadAllText)) : string.Empty;
            }
        }

        public string Url { get { return "http://127.0.0.1:" + _port + "/"; } }

        /// <summary>
        /// The User-Agent header the requests send, as a browser does (none when null); the book grid reads it.
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Requests a path of the site, following redirects; gives the final address and the body.
        /// </summary>
        public string Get(string path, out Uri finalUri, CookieContainer cookies = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path.TrimStart('/'));
            request.CookieContainer = cookies ?? new CookieContainer();
            request.UserAgent = UserAgent;
            request.Timeout = 300000;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                finalUri = response.ResponseUri;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The inputs of a page's form as a browser posts them, their values decoded; submit buttons only when their
        /// name ends with <paramref name="button"/> (all of them for ""), image buttons never.
        /// </summary>
        public static Dictionary<string, string> Fields(string page, string button = null)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(page, "<input[^>]*>"))
            {
                Match name = Regex.Match(input.Value, "name=\"([^\"]*)\"");
                if (name.Success && !input.Value.Contains("type=\"image\"")
                    && (!input.Value.Contains("type=\"submit\"") || (button != null && name.Groups[1].Value.EndsWith(button))))
                    fields[name.Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(input.Value, " value=\"([^\"]*)\"").Groups[1].Value);
            }
            return fields;
        }

        /// <summary>
        /// Posts fields to a path of the site as a form does; gives the page it ends on and its address.
        /// </summary>
        public string Post(string path, Dictionary<string, string> fields, CookieContainer cookies, out Uri final)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path.TrimStart('/'));
            request.CookieContainer = cookies;
            request.UserAgent = UserAgent;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                final = response.ResponseUri;
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Posts a page's form back to <paramref name="path"/> as a browser does (its inputs but the buttons, then the given fields).
        /// </summary>
        public string PostBack(string path, string page, CookieContainer cookies, Dictionary<string, string> given)
        {
            var fields = Fields(page);
            foreach (var field in given)
                fields[field.Key] = field.Value;
            Uri final;
            return Post(path, fields, cookies, out final);
        }

        /// <summary>
        /// Posts a page's form to its action as a browser does when the button named ...<paramref name="button"/> is
        /// pressed: its inputs (hidden ones, the CSRF token among them), the given values by the end of their names.
        /// </summary>
        public string Submit(string page, string button, Dictionary<string, string> values, CookieContainer cookies, out Uri final)
        {
            var fields = Fields(page, button);
            foreach (var value in values)
                fields[fields.Keys.Single(k => k.EndsWith(value.Key))] = value.Value;
            return Post(WebUtility.HtmlDecode(Regex.Match(page, "<form[^>]* action=\"([^\"]*)\"").Groups[1].Value), fields, cookies, out final);
        }

        /// <summary>
        /// Posts a client callback as WebForm_DoCallback does: the form's fields with __CALLBACKID and __CALLBACKPARAM
        /// (JSON with the router, the other values and the page's CSRF token); the answer must not report a failure.
        /// </summary>
        public string Callback(string path, string page, CookieContainer cookies, string values)
        {
            string token = Regex.Match(page, "name=\"obbevoCSRFToken\" id=\"obbevoCSRFToken\" value=\"([^\"]*)\"").Groups[1].Value;
            string result = PostBack(path, page, cookies, new Dictionary<string, string>
            {
                { "__CALLBACKID", "__Page" },
                { "__CALLBACKPARAM", "{" + values + ",\"obbevoCSRFToken\":\"" + token + "\"}" }
            });
            Assert.DoesNotContain("\"success\":\"0\"", result);
            return result;
        }

        /// <summary>
        /// Starts a stand-in of stubs/ (its exe, relative to the checkout) on the port with the arguments, unless something
        /// answers there already (a site's start starts the stand-ins); gives the process it started, else null.
        /// </summary>
        public static Process StandIn(string exe, int port, string arguments)
        {
            if (Answers(port))
                return null;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start-site.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            Process process = Process.Start(new ProcessStartInfo("mono", exe + " --port " + port + " " + arguments)
                { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true });
            for (int i = 0; i < 50 && !Answers(port); i++)
                System.Threading.Thread.Sleep(200);
            return process;
        }

        private static bool Answers(int port)
        {
            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    client.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the arguments as JSON to a web method of the site's script service (ServerApi.asmx), as the page scripts
        /// do; gives the "d" of its answer.
        /// </summary>
        public JToken Api(string method, object arguments, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + "ServerApi.asmx/" + method);
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(arguments ?? new object()));
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return JObject.Parse(reader.ReadToEnd())["d"];
        }

        /// <summary>
        /// Fetches Default.aspx and posts its form back as a browser does on Login; gives the page it ends on.
        /// </summary>
        public string SignIn(string email, CookieContainer cookies, string password = Password)
        {
            Uri final;
            return SignIn(email, cookies, out final, password);
        }

        public string SignIn(string email, CookieContainer cookies, out Uri final, string password = Password)
        {
            var fields = Fields(Get("Default.aspx", out final, cookies), "btnLogin");
            fields[fields.Keys.Single(k => k.EndsWith("userID_input"))] = email;
            fields["pwdhid"] = password;
            return Post("Default.aspx", fields, cookies, out final);
        }

        public void Dispose()
        {
            Stop();
        }

        private void Stop()
        {
            Run("--stop");
        }

        private string Run(string argument)
        {
            var start = new ProcessStartInfo("bash", "start-site.sh " + argument)
            {
                WorkingDirectory = _root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["SITE_DIR"] = SiteFolder;
            start.EnvironmentVariables["SITE_PORT"] = _port.ToString();
            start.EnvironmentVariables["FCGI_PORT"] = _fastCgiPort.ToString();
            start.EnvironmentVariables["RUN_DIR"] = _folder;
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error.Result;
            }
        }

        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(source))
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
        }
    }
}
