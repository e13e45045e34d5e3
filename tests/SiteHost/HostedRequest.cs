// Runs library calls inside an ASP.NET request of an application that the test process hosts itself
// (ApplicationHost, in an AppDomain of its own): data methods that need the request (Obbevo.Web.Core.Utilities.EncodeText
// reads its cache) get one, and the application's web.config (the tests' App.config) gives the connection string.
// Calls and their results cross the AppDomain boundary, so they must be serializable (a lambda that captures nothing).
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Obbevo.Tests.SiteHost
{
    public sealed class HostedRequest : MarshalByRefObject
    {
        /// <summary>
        /// An application in a folder of its own (web.config and bin, a copy of the tests' folder) for this port's tests.
        /// </summary>
        public static HostedRequest Create(int port)
        {
            string folder = Path.Combine(Path.GetTempPath(), "obbevo-hosted-" + port);
            string bin = Path.Combine(folder, "bin");
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(folder, "web.config"));
            return (HostedRequest)ApplicationHost.CreateApplicationHost(typeof(HostedRequest), "/", folder);
        }

        public object Run(Func<object> call)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("", "", new StringWriter()));
            try
            {
                return call();
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
