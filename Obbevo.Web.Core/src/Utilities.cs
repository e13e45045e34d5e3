using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Web;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Web.Configuration;
using Obbevo.Web.Core;
using Obbevo.Web.Text;
using Obbevo.Web.Core.Properties;

namespace Obbevo.Web.Core 
{
    public sealed class Utilities 
    {
        #region Private Constructor

        private Utilities()
        {
        }

        #endregion

        /// <summary>
        /// Gets the path to root directory.
        /// </summary>
        /// <value>A string indicating the path to root.</value>
        public static string PathToRoot
        {
            get
            {
                string pathToRoot = WebConfigurationManager.AppSettings["PathToRoot"];
                if (pathToRoot == null)
                {
                    string forcedFullPath = WebConfigurationManager.AppSettings["ForceFullPathToRoot"];
                    string applicationPath = HttpContext.Current.Request.ApplicationPath;
                    if (forcedFullPath != null &&
                        String.Compare(forcedFullPath, "true", true, CultureInfo.InvariantCulture) == 0)
                    {
                        if (applicationPath == "/")
                        {
                            return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + applicationPath;
                        }
                        return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) +
                               applicationPath + "/";
                    }
                    if (applicationPath == "/")
                    {
                        return applicationPath;
                    }
                    return applicationPath + "/";
                }
                return pathToRoot;
            }
        }

        /// <summary>
        /// Gets the path to the application's "images" directory.
        /// </summary>
        /// <value>A string indicating the path to images.</value>
        public static string PathToImages
        {
            get
            {
                return PathToRoot + "images/";
            }
        }

        /// <summary>
        /// Builds a path, based on the application's settings, for use in mapping a Url.
        /// </summary>
        /// <param name="pathFromRoot">The path to the virtual resource, 
        /// in relation to the root of the application</param>
        /// <returns>A fully qualified path that includes a leading slash.</returns>
        public static string BuildVirtualPath(string pathFromRoot)
        {
            return BuildVirtualPath(pathFromRoot, null);
        }

        /// <summary>
        /// Builds a path, based on the application's settings, for use in mapping a Url.
        /// </summary>
        /// <param name="pathFromRoot">The path to the virtual resource, 
        /// in relation to the root of the application</param>
        /// <param name="qsData">Additional querystring data</param>
        /// <returns>A fully qualified path that includes a leading slash.</returns>
        public static string BuildVirtualPath(string pathFromRoot, string qsData)
        {
            if (pathFromRoot == null)
            {
                throw new ArgumentNullException("pathFromRoot", Resources.StringCantBeNull);
            }
            if (String.IsNullOrEmpty(qsData))
            {
                if (pathFromRoot.StartsWith("/"))
                {
                    return PathToRoot + pathFromRoot.Substring(1);
                }
                return PathToRoot + pathFromRoot;
            }
            if (pathFromRoot.StartsWith("/"))
            {
                return PathToRoot + pathFromRoot.Substring(1) + "?" + qsData;
            }
            return PathToRoot + pathFromRoot + "?" + qsData;
        }


        /// <summary>
        /// Builds a path, based on the application's settings, for use in adding an
        /// included page's JavaScript file.
        /// </summary>
        /// <param name="scriptFile"></param>
        /// <returns></returns>
        public static string PageScriptInclude(string scriptFile)
        {
            return PathToRoot + Constants.Pathing.PathToPageScripts + scriptFile;
        }

        /// <summary>
        /// Builds a path, based on the application's settings, for use in adding an
        /// included common JavaScript file.
        /// </summary>
        /// <param name="scriptFile"></param>
        /// <returns></returns>
        public static string ScriptInclude(string scriptFile)
        {
            return PathToRoot + Constants.Pathing.PathToIncludes + scriptFile;
        }

        /// <summary>
        /// Gets the sort image ascending.
        /// </summary>
        /// <value>The sort image ascending.</value>
        public static string SortImageAscending
        {
            get
            {
                return PathToImages + "SortAsc.gif";
            }
        }

        /// <summary>
        /// Gets the sort image descending.
        /// </summary>
        /// <value>The sort image descending.</value>
        public static string SortImageDescending
        {
            get
            {
                return PathToImages + "SortDesc.gif";
            }
        }

        /// <summary>
        /// Redirects the user to the supplied link using <see cref="HttpResponse.Redirect(string, bool)"/>.
        /// <remarks>Query string data can be added to the supplied link.</remarks>
        /// </summary>
        /// <param name="link">The link to redirect the user.</param>
        public static void RedirectUser(string link)
        {
            RedirectUser(link, null);
        }

        /// <summary>
        /// Redirects the user to the supplied link using <see cref="HttpResponse.Redirect(string, bool)"/>.
        /// </summary>
        /// <param name="link">The link to redirect the user.</param>
        /// <param name="queryString">The querystring data to append to the link.</param>
        public static void RedirectUser(string link, string queryString)
        {
            RedirectUser(link, queryString, true);
        }

        /// <summary>
        /// Redirects the user to the supplied link using <see cref="HttpResponse.Redirect(string, bool)"/>.
        /// </summary>
        /// <param name="link">The link to redirect the user.</param>
        /// <param name="queryString">The querystring data to append to the link.</param>
        /// <param name="addPathToRoot">If it <see langword="true"/> then '<see cref="Utilities.PathToRoot"/>' is added to the beginning of the link.</param>
        public static void RedirectUser(string link, string queryString, bool addPathToRoot)
        {
            RedirectUser(link, queryString, addPathToRoot, true);
        }

        /// <summary>
        /// Redirects the user to the supplied link using <see cref="HttpResponse.Redirect(string, bool)"/>.
        /// </summary>
        /// <param name="link">The link to redirect the user.</param>
        /// <param name="queryString">The querystring data to append to the link.</param>
        /// <param name="addPathToRoot">If it <see langword="true"/> then '<see cref="Utilities.PathToRoot"/>' is added to the beginning of the link.</param>
        /// <param name="endResponse"></param>
        public static void RedirectUser(string link, string queryString, bool addPathToRoot, bool endResponse)
        {
            link = BuildRedirectUrl(link, queryString, addPathToRoot);
            HttpContext.Current.Response.Redirect(link, endResponse);
        }

        /// <summary>
        /// Builds the redirect URL.
        /// </summary>
        /// <param name="link">The link.</param>
        /// <param name="queryString">The query string.</param>
        /// <param name="addPathToRoot">if set to <c>true</c> [add path to root].</param>
        /// <returns></returns>
        public static string BuildRedirectUrl(string link, string queryString, bool addPathToRoot)
        {
            if (link == null)
            {
                throw new ArgumentNullException("link", Resources.StringCantBeNull);
            }
            if (!String.IsNullOrEmpty(queryString))
            {
                if (!link.EndsWith("?"))
                {
                    link += "?";
                }
                link += queryString;
            }
            if (addPathToRoot && !link.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                link = PathToRoot + link;
            }
            return link;
        }

        /// <summary>
        /// Redirects to error page with the supplied error.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public static void RedirectToError(string errorCode)
        {
            RedirectToError(errorCode, true);
        }

        /// <summary>
        /// Redirects to error page with the supplied error.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="endResponse"></param>
        public static void RedirectToError(string errorCode, bool endResponse)
        {
            if (!String.IsNullOrEmpty(errorCode))
            {
                SecureQueryString ssQS = new SecureQueryString();
                ssQS["errorCode"] = errorCode;
                Utilities.RedirectUser(Constants.Pages.Error, ssQS.EncryptedString, true, endResponse);
            }
            else
            {
                Utilities.RedirectUser(Constants.Pages.Error, null, true, endResponse);
            }
        }

        /// <summary>
        /// Redirects to the "Expected" error page with the supplied error.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public static void RedirectToExpectedError(string errorCode, bool isMobile)
        {
            string errorPage = isMobile ? "MobileExpectedError.aspx" : Constants.Pages.ExpectedError;
            if (!Global.PageSuppressesRedirect)
            {
                if (!String.IsNullOrEmpty(errorCode))
                {
                    SecureQueryString ssQS = new SecureQueryString();
                    ssQS["errorCode"] = errorCode;
                    RedirectUser(errorPage, ssQS.EncryptedString);
                }
                else
                {
                    RedirectUser(errorPage);
                }
            }
        }

        public static void RedirectToExpectedError(string errorCode)
        {
            RedirectToExpectedError(errorCode, false);
        }

        /// <summary>
        /// Builds the path to the edit web text page.
        /// </summary>
        /// <param name="lookupKey">The lookup key.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="parentType">Type of the parent.</param>
        /// <returns></returns>
        public static string PathToEditWebText(string lookupKey, int parentId, ParentTypes parentType)
        {
            return PathToEditWebText(Constants.Pages.EditWebText, lookupKey, parentId, parentType);
        }

        /// <summary>
        /// Builds the path to the edit web text page.
        /// </summary>
        /// <param name="pathToPage">The path to page.</param>
        /// <param name="lookupKey">The lookup key.</param>
        /// <param name="parentId">The parent id.</param>
        /// <param name="parentType">Type of the parent.</param>
        /// <returns></returns>
        public static string PathToEditWebText(string pathToPage, string lookupKey, int parentId, ParentTypes parentType)
        {
            SecureQueryString sSQS = new SecureQueryString();
            sSQS[Constants.Querystring.WebTextLookupKey] = lookupKey;
            sSQS[Constants.Querystring.WebTextParentId] = parentId.ToString(CultureInfo.InvariantCulture);
            sSQS[Constants.Querystring.WebTextParentType] = Obbevo.Core.Utilities.GetInt(parentType).ToString();
            return BuildVirtualPath(pathToPage) + "?" + sSQS.EncryptedString;
        }

        /// <summary>
        /// Compares the supplied page to the page that currently being requested.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns><see langword="true"/> if the pages are the same; otherwise <see langword="false"/>.</returns>
        public static bool IsSpecificPage(string page)
        {
            return StringComparer.InvariantCultureIgnoreCase.Compare(Global.CurrentPage, page) == 0;
        }

        /// <summary>
        /// Hides the supplied control.
        /// </summary>
        /// <param name="controlToHide"></param>
        public static void HideControl(System.Web.UI.Control controlToHide)
        {
            if (controlToHide != null)
            {
                controlToHide.Visible = false;
            }
        }

        /// <summary>
        /// Gets the querystring value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string GetQuerystringValue(string key)
        {
            string data = HttpContext.Current.Request.QueryString["data"];
            if (String.IsNullOrEmpty(data))
                return "";

            SecureQueryString ssqs = new SecureQueryString(data);
            return ssqs[key];
        }

        /// <summary>
        /// Gets the decrypted query string.
        /// </summary>
        /// <value>The decrypted query string.</value>
        public static NameValueCollection DecryptedQueryString
        {
            get
            {
                string queryString = HttpContext.Current.Request.QueryString["data"];
                if (String.IsNullOrEmpty(queryString))
                {
                    return HttpContext.Current.Request.QueryString;
                }
                else
                {
                    try
                    {
                        return new SecureQueryString(queryString);
                    }
                    catch (InvalidSecureQueryStringException)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the required decrypted query string.
        /// </summary>
        /// <value>The required decrypted query string.</value>
        public static NameValueCollection RequiredDecryptedQueryString
        {
            get
            {
                string queryString = HttpContext.Current.Request.QueryString["data"];
                if (String.IsNullOrEmpty(queryString))
                {
                    throw new AccessViolationException();
                }
                else
                {
                    try
                    {
                        return new SecureQueryString(queryString);
                    }
                    catch (InvalidSecureQueryStringException)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the required decrypted query string.
        /// </summary>
        /// <param name="validationKey">The validation key.</param>
        /// <param name="keyType">Type of the key.</param>
        /// <value>The required decrypted query string.</value>
        public static NameValueCollection GetRequiredDecryptedMobileQueryString(string validationKey, KeyType keyType = KeyType.Legacy)
        {
            string queryString = HttpContext.Current.Request.QueryString["data"];
            if (String.IsNullOrEmpty(queryString))
            {
                throw new AccessViolationException();
            }
            try
            {
                if (keyType == KeyType.Rfc2898)
                {
                    return new MobileSecureQueryStringRfc2898(queryString, validationKey);
                }
                return new MobileSecureQueryString(queryString, validationKey);
            }
            catch (InvalidSecureQueryStringException)
            {
                return null;
            }
        }
        
        /// <summary>
        /// Gets the required des decrypted query string.
        /// </summary>
        /// <value>The required des decrypted query string.</value>
        public static NameValueCollection DesDecryptedQueryString
        {
            get
            {
                string queryString = HttpContext.Current.Request.QueryString["data"];
                if (String.IsNullOrEmpty(queryString))
                {
                    throw new AccessViolationException();
                }
                else
                {
                    try
                    {
                        return new SecureQueryString(queryString, true);
                    }
                    catch (InvalidSecureQueryStringException)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the full path to root.
        /// </summary>
        /// <value>The full path to root.</value>
        /// <remarks>Adds the full path to root to ensure the url will resolve.</remarks>
        public static string FullPathToRoot
        {
            get
            {
                string pathToRoot = WebConfigurationManager.AppSettings["FullPathToRoot"];
                if (String.IsNullOrEmpty(pathToRoot))
                {
                    return HttpContext.Current.Request.Url.GetLeftPart(
                        UriPartial.Authority) + HttpContext.Current.Request.ApplicationPath + "/";
                    
                }
                else
                {
                    return pathToRoot;
                }
            }
        }

        /// <summary>
        /// Wraps the supplied string in CDATA tags, and appends it to the supplied node 
        /// (XML Element) name.
        /// </summary>
        /// <param name="xmlBuilder">The builder used to create the XML.</param>
        /// <param name="nodeName">The name of XML element.</param>
        /// <param name="nodeValue">The value to surround with CDATA tags.</param>
        public static void CDATASection(StringBuilder xmlBuilder, string nodeName, string nodeValue)
        {
            if (xmlBuilder == null)
            {
                throw new ArgumentNullException("xmlBuilder", Resources.xmlBuilderNull);
            }
            xmlBuilder.AppendFormat(@"<{0}><![CDATA[{1}]]></{0}>", nodeName, nodeValue);
        }

        /// <summary>
        /// Wraps the supplied string in CDATA tags, and appends it to the supplied node 
        /// (XML Element) name.
        /// </summary>
        /// <param name="nodeName">The name of XML element.</param>
        /// <param name="nodeValue">The value to surround with CDATA tags.</param>
        /// <returns>A string containing the formatted CDATA section.</returns>
        public static string CDATASection(string nodeName, string nodeValue)
        {
            return string.Format(CultureInfo.InvariantCulture, @"<{0}><![CDATA[{1}]]></{0}>",
                nodeName, nodeValue);
        }

        /// <summary>
        /// Takes a string and wraps it in double quotes, encoding
        /// the double quotes within the string to be <c>\"</c>.
        /// </summary>
        /// <param name="toEncode">
        /// The string to quote and escape.
        /// </param>
        /// <returns>
        /// The supplied string, escaped and wrapped in double quotes.
        /// </returns>
        public static string JsonString(string toEncode)
        {
            if (string.IsNullOrEmpty(toEncode))
                return "\"\"";

            char c;
            int len = toEncode.Length;
            StringBuilder sb = new StringBuilder(len + 4);

            sb.Append('"');

            for (int i = 0; i < len; i += 1)
            {
                c = toEncode[i];
                if ((c == '\\') || (c == '"'))
                {
                    sb.Append('\\');
                    sb.Append(c);
                }
                else if (c == '>')
                    sb.Append("\\u003e");
                else if (c == '\b')
                    sb.Append("\\b");
                else if (c == '\t')
                    sb.Append("\\t");
                else if (c == '\n')
                    sb.Append("\\n");
                else if (c == '\f')
                    sb.Append("\\f");
                else if (c == '\r')
                    sb.Append("\\r");
                else
                {
                    if (c < ' ')
                    {
                        string t = "000" + ((int)c).ToString("X", CultureInfo.InvariantCulture);
                        sb.Append("\\u" + t.Substring(t.Length - 4));
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Encodes the text contained within the supplied DataSet.
        /// </summary>
        /// <param name="ds">The DataSet.</param>
        public static void EncodeText(bool encodeParameter, DataSet ds)
        {
            EncodeText(encodeParameter, ds, null);
        }

        /// <summary>
        /// Encodes the text contained within the supplied DataTable.
        /// </summary>
        /// <param name="encodeParameter"></param>
        /// <param name="dt">The DataTable.</param>
        public static void EncodeText(bool encodeParameter, DataTable dt)
        {
            EncodeText(encodeParameter, dt, null);
        }

        /// <summary>
        /// Encodes the text within a DataSet, excluding columns in the supplied table/column pairs
        /// </summary>
        /// <param name="encodeParameter"></param>
        /// <param name="ds">The DataSet.</param>
        /// <param name="excludes">The column exclusions.</param>
        public static void EncodeText(bool encodeParameter, DataSet ds, Collection<TableFieldExclusion> excludes)
        {
            if (!encodeParameter)
            {
                return;
            }
            
            foreach (DataTable dt in ds.Tables)
            {
                EncodeText(encodeParameter, dt, excludes);
            }
        }

        /// <summary>
        /// Encodes the text contained within the supplied DataTable, excluding columns in the supplied column pairs.
        /// </summary>
        /// <param name="encodeParameter"></param>
        /// <param name="dt">The DataTable.</param>
        /// <param name="excludes">The column exclusions.</param>
        public static void EncodeText(bool encodeParameter, DataTable dt, Collection<TableFieldExclusion> excludes)
        {
            object dictObject = HttpContext.Current.Cache["TranslationDictionaries"];

            StringDictionary translations = null;
            if (dictObject != null)
            {
                Dictionary<string, StringDictionary> transDict = (Dictionary<string, StringDictionary>)dictObject;
                if (transDict.ContainsKey(Thread.CurrentThread.CurrentUICulture.Name))
                {
                    translations = transDict[Thread.CurrentThread.CurrentUICulture.Name];
                }
            }

            if (!encodeParameter && translations == null)
            {
                return;
            }

            if (excludes == null)
            {
                excludes = new Collection<TableFieldExclusion>();
            }

            DataColumnCollection columns = dt.Columns;
            foreach (DataRow dr in dt.Rows)
            {
                foreach (DataColumn dc in columns)
                {
                    if (dc.DataType == Type.GetType("System.String"))
                    {
                        string toEncode = translateText(dr[dc.ColumnName].ToString(), translations);
                        if (encodeParameter)
                        {
                            TableFieldExclusion exclude = new TableFieldExclusion(dt.TableName, dc.ColumnName);
                            if (!excludes.Contains(exclude))
                            {
                                toEncode = HttpUtility.HtmlEncode(toEncode);
                            }
                        }
                        dr[dc.ColumnName] = toEncode;
                    }
                }
            }
        }

        private static string translateText(string key, StringDictionary translations)
        {
            if (translations == null)
            {
                return key;
            }

            string value = translations[key];
            if (!String.IsNullOrEmpty(value))
            {
                return value;
            }
            return key;
        }

        /// <summary>
        /// Enumerated type for denoting Rfc2898 encryption.
        /// </summary>
        public enum KeyType : int
        {
            Rfc2898 = 0,
            Legacy = 1
        }
    }
}
