using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;

namespace Obbevo.ExceptionHandling
{
    /// <summary>
    /// Writes an error, where it was caught and its extra values to a log file in the folder
    /// that the LogFileDirectory setting names (the site's LogFiles folder when it is not set).
    /// </summary>
    public static class ExceptionPrep
    {
        private static readonly object _lock = new object();

        public static string LogError(Exception error, string caughtBy)
        {
            return LogError(error, caughtBy, string.Empty, null);
        }

        public static string LogError(Exception error, string caughtBy, string message)
        {
            return LogError(error, caughtBy, message, null);
        }

        /// <summary>
        /// Logs the error and returns the text that was written.
        /// </summary>
        public static string LogError(Exception error, string caughtBy, string message, NameValueCollection extraInfo)
        {
            StringBuilder entry = new StringBuilder();
            entry.AppendLine("Time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            entry.AppendLine("Caught By: " + caughtBy);
            if (!string.IsNullOrEmpty(message))
            {
                entry.AppendLine("Message: " + message);
            }
            if (extraInfo != null)
            {
                foreach (string key in extraInfo.AllKeys)
                {
                    entry.AppendLine(key + ": " + extraInfo[key]);
                }
            }
            if (HttpContext.Current != null)
            {
                try
                {
                    entry.AppendLine("Url: " + HttpContext.Current.Request.Url);
                }
                catch (HttpException)
                {
                }
            }
            for (Exception ex = error; ex != null; ex = ex.InnerException)
            {
                entry.AppendLine(ex.GetType().FullName + ": " + ex.Message);
                entry.AppendLine(ex.StackTrace);
            }
            string logEntry = entry.ToString();

            try
            {
                string directory = LogDirectory();
                Directory.CreateDirectory(directory);
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(directory, "Error_" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        logEntry + Environment.NewLine);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return logEntry;
        }

        private static string LogDirectory()
        {
            string directory = ConfigurationManager.AppSettings["LogFileDirectory"];
            if (string.IsNullOrEmpty(directory))
            {
                directory = HttpContext.Current != null
                    ? HttpContext.Current.Server.MapPath("~/LogFiles/")
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LogFiles");
            }
            return directory;
        }
    }
}
