// Serves a copy of 013_Obbevo/site (built, with the database set up) through start-site.sh on its own
// ports and run folder; licensed copies get LicensedStateModule in their bin and web.config.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace Obbevo.Tests.SiteHost
{
    public class TestSite : IDisposable
    {
        private readonly string _root;
        private readonly string _folder;
        private readonly int _port;
        private readonly int _fastCgiPort;

        public TestSite(int port, bool licensed)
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
            CopyFolder(Path.Combine(_root, "013_Obbevo", "site"), SiteFolder);

            string webConfig = Path.Combine(SiteFolder, "web.config");
            string config = File.ReadAllText(webConfig).Replace("/tmp/obbevo-site", _folder);
            if (licensed)
            {
                string module = typeof(LicensedStateModule).Assembly.Location;
                File.Copy(module, Path.Combine(SiteFolder, "bin", Path.GetFileName(module)), true);
                config = config.Replace("</httpModules>",
                    "  <add name=\"LicensedStateModule\" type=\"" + typeof(LicensedStateModule).AssemblyQualifiedName + "\" />\n    </httpModules>");
            }
            File.WriteAllText(webConfig, config);

            string output = Run("--no-build");
            if (!output.Contains("answered 200") && !output.Contains("answered 302"))
                throw new InvalidOperationException("The test site did not start: " + output);
        }

        public string SiteFolder { get { return Path.Combine(_folder, "site"); } }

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
        /// Requests a path of the site, following redirects; gives the final address and the body.
        /// </summary>
        public string Get(string path, out Uri finalUri, CookieContainer cookies = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path.TrimStart('/'));
            request.CookieContainer = cookies ?? new CookieContainer();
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
