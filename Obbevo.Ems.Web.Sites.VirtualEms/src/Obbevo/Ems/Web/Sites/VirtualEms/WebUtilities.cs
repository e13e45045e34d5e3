using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Obbevo.Configuration;
using Obbevo.Core;
using Obbevo.Data;
using Obbevo.Ems.Configuration;
using Obbevo.Ems.Facilities;
using Obbevo.Ems.Reservations;
using Obbevo.Web.Controls;
using Obbevo.Web.Core;
using Resources;
using Utilities = Obbevo.Core.Utilities;

namespace Obbevo.Ems.Web.Sites.VirtualEms
{
    /// <summary>
    /// Various static helper methods.
    /// </summary>
    public class WebUtilities
    {
        /// <summary>
        /// Builds a key:value pair (string)
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="includeComma">True to include a comma at the end.</param>
        /// <returns>Key and value paired up in a string.</returns>
        public static string BuildJsonPair(string key, string value, bool includeComma)
        {
            string returnValue;

            if (includeComma)
            {
                // Both key and value go through JsonString, so the output is two quoted JSON
                // strings separated by a colon, plus a trailing comma when requested.
                returnValue = string.Format("{0}:{1},",
                    Obbevo.Web.Core.Utilities.JsonString(key),
                    Obbevo.Web.Core.Utilities.JsonString(value));
            }
            else
            {
                returnValue = string.Format("{0}:{1}",
                    Obbevo.Web.Core.Utilities.JsonString(key),
                    Obbevo.Web.Core.Utilities.JsonString(value));
            }

            return returnValue;
        }

        /// <summary>
        /// Builds a key:value pair (control)
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="controlToRenderContents">The control to render contents.</param>
        /// <param name="includeComma">True to include a comma at the end.</param>
        /// <returns>Key and value paired up in a string.</returns>
        public static string BuildJsonPair(string key, Control controlToRenderContents, bool includeComma)
        {
            return BuildJsonPair(key, renderControlWithoutWhitespace(controlToRenderContents), includeComma);
        }

        /// <summary>
        /// Builds a key:value pair (control)
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="controlToRenderContents">The control to render contents.</param>
        /// <param name="appendTo">The StringBuilder to which the JSON pair should be appended.</param>
        public static void BuildJsonPair(string key, Control controlToRenderContents, StringBuilder appendTo)
        {
            // Delegates to the StringBuilder overload, so the comma rule based on the builder's
            // last character applies here too.
            BuildJsonPair(key, renderControlWithoutWhitespace(controlToRenderContents), appendTo);
        }

        /// <summary>
        /// Renders the control without whitespace.
        /// </summary>
        /// <param name="controlToRender">The control to render.</param>
        /// <returns></returns>
        private static string renderControlWithoutWhitespace(Control controlToRender)
        {
            // get the rendered text
            string returnValue = BasePage.RenderContentsOfControl(controlToRender);

            // now remove all unnecessary/harmful whitespace (tabs and newlines)
            Regex rgx = new Regex(">[ \t\r\n\v\f]*<");
            // Only whitespace between a closing '>' and the next '<' is collapsed, so text inside
            // elements keeps its spacing; e.g. "<b>\n\t<i>" becomes "<b><i>".
            returnValue = rgx.Replace(returnValue, "><");

            return returnValue;
        }

        /// <summary>
        /// Builds a key:value pair (string)
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="appendTo">The StringBuilder to which the JSON pair should be appended.</param>
        public static void BuildJsonPair(string key, string value, StringBuilder appendTo)
        {
            // A comma is prepended only when the builder's last character is a double quote, i.e.
            // right after a previous quoted value; an empty builder throws here because index -1
            // is read.
            string formatString = (appendTo[appendTo.Length - 1] == '"') ? ",{0}:{1}" : "{0}:{1}";
            appendTo.AppendFormat(formatString, Obbevo.Web.Core.Utilities.JsonString(key), Obbevo.Web.Core.Utilities.JsonString(value));
        }

        /// <summary>
        /// Used to extract out customized data ids from a query string to screens with multi-tenancy.
        /// </summary>
        /// <param name="ids">A comma-separated string of ids.</param>
        /// <returns></returns>
        public static string BuildFacilityXmlFromString(string ids)
        {
            return BuildFacilityXmlFromString(ids, ',');
        }

        /// <summary>
        /// Used to extract out customized data ids from a query string to screens with multi-tenancy.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <param name="delimiter">The delimiter.</param>
        /// <returns></returns>
        public static string BuildFacilityXmlFromString(string ids, char delimiter)
        {
            StringBuilder xmlIds = new StringBuilder();

            XmlWriter writer = XmlHelper.GetWriter(xmlIds, "facilities");

            // Every piece becomes a facility element, including empty pieces; "1,,2" yields three
            // elements, one with an empty id, and a null ids throws.
            string[] split = ids.Split(delimiter);

            for (int i = 0; i < split.Length; i++)
            {
                writer.WriteStartElement("facility");
                writer.WriteAttributeString("id", split[i]);
                writer.WriteEndElement();
            }

            // The writer must be cleaned up before reading the builder, otherwise buffered output
            // may not yet be in xmlIds.
            XmlHelper.CleanUpWriter(writer);

            return xmlIds.ToString();
        }

        /// <summary>
        /// Gets a date from a date with a day.
        /// </summary>
        /// <param name="startDate">A date with a one-letter day of the week appended r-to-l.</param>
        /// <param name="datesCommaList">The dates comma list.</param>
        /// <returns></returns>
        public static string BuildDatesXml(object startDate, string datesCommaList)
        {
            StringBuilder xmlDates = new StringBuilder();

            xmlDates.Append("<Dates>");
            // With no list of dates, a single Date element is built from startDate; otherwise
            // startDate is ignored and one element is written per comma-separated entry.
            if (string.IsNullOrEmpty(datesCommaList))
            {
                // The invariant culture and yyyy-MM-dd keep the requestedDate attribute
                // independent of the user's culture.
                xmlDates.AppendFormat(CultureInfo.InvariantCulture, "<Date requestedDate=\"{0:yyyy-MM-dd}\" />", Utilities.GetDateFromDateWithDay(startDate));
            }
            else
            {
                foreach (string date in new List<string>(datesCommaList.Split(',')))
                {
                    xmlDates.AppendFormat(CultureInfo.InvariantCulture, "<Date requestedDate=\"{0:yyyy-MM-dd}\" />", Utilities.GetLocalizedDate(date));
                }
            }
            xmlDates.Append("</Dates>");

            return xmlDates.ToString();
        }

        /// <summary>
        /// Adds the resource messages.
        /// </summary>
        /// <param name="jsMsgs">The js msgs.</param>
        public static void AddResourceMessages(JsonBuilder jsMsgs)
        {
            jsMsgs.Append("SubItemMaxViolation", Resources.Messages.AddServicesSubItemMaxViolation);
            jsMsgs.Append("SubItemMinViolation", Resources.Messages.SubItemMinViolation);
            jsMsgs.Append("RequiresService", Resources.Messages.AddServicesResourceRequiresService);
            jsMsgs.Append("RequiresEstimatedCount", Resources.Messages.AddServicesResourceRequiresEstimatedCount);
            jsMsgs.Append("MaxQuantityViolation", Resources.Messages.AddServicesMaxQuantityViolation);
            jsMsgs.Append("ResourceRequiresBillingRef", Resources.Messages.ResourceRequiresBillingRef);
            jsMsgs.Append("ResourceRequiresPONumber", Resources.Messages.ResourceRequiresBillingRef);
            jsMsgs.Append("CantRemoveHost", Resources.Messages.RoomRequestCannontRemoveHost);
            jsMsgs.Append("AddServicesCheckButNoQuantity", Resources.Messages.AddServicesCheckButNoQuantity);
            jsMsgs.Append("ContactNameRequired", Resources.Messages.ConactNameRequired);
            jsMsgs.Append("ApplyingSelection", Resources.Messages.ApplyingSelection);
            jsMsgs.Append("Success", Resources.Messages.Success);
            jsMsgs.Append("SpecialInstructionsMaxLength", Resources.Messages.SpecialInstructionsMaxLength);
            jsMsgs.Append("NotesMaxLength", Resources.Messages.AddServicesNotesMaxLength);
            jsMsgs.Append("QuantityMustBeNumber", Resources.Messages.QuantityMustBeNumber);
            jsMsgs.Append("MinQuantityViolation", Resources.Messages.AddServicesMinQuantityViolation);
            jsMsgs.Append("QuantityServesWarning", Resources.Messages.QuantityServesWarning);
        }

        /// <summary>
        /// Reusable Resources_ItemDataBound function
        /// </summary>
        /// <param name="e"></param>
        /// <param name="resourceGroups"></param>
        /// <param name="servicesBoxClientId"></param>
        /// <param name="estimatedCountBoxClientId"></param>
        /// <param name="packageResources"></param>
        /// <returns></returns>
        public static StringBuilder Resources_ItemDataBound(RepeaterItemEventArgs e, DataTable resourceGroups, String servicesBoxClientId, String estimatedCountBoxClientId, String serviceStartTimeBoxClientId, String serviceEndTimeBoxClientId, DataTable packageResources)
        {
            StringBuilder js = new StringBuilder();
            // Header, footer and separator items carry no data row, so they return an empty
            // builder.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView row = ((DataRowView) e.Item.DataItem);
                Repeater r = (Repeater)e.Item.FindControl("RG");
                // Only resource groups belonging to this row's resource are bound, ordered by
                // SeqNo and then Description; the id is concatenated straight into the filter
                // expression.
                r.DataSource = new DataView(resourceGroups, "ResourceId = " + row["resourceId"].ToString(), "SeqNo ASC, Description ASC", DataViewRowState.CurrentRows);
                r.DataBind();

                String resourceCategory = row["CategoryId"].ToString();

                // The record is a pipe-delimited list read by position on the client, so the order
                // of the following appends must not change and each field ends with '|'.
                js.AppendFormat("{0}|", resourceCategory);
                js.AppendFormat("{0}|", row["resourceId"].ToString());

                CheckBox resource = (CheckBox)e.Item.FindControl("resource");
                js.AppendFormat("{0}|", resource.ClientID);
                resource.InputAttributes.Add("onclick", "toggleResource(this, " + row["resourceId"].ToString() + ");");
                resource.InputAttributes.Add("onkeypress", "return Obbevo.suppressSubmitOnReturn(event);");

                ObbevoTextBox quantity = (ObbevoTextBox)e.Item.FindControl("quantity");
                js.AppendFormat("{0}|", quantity.ClientID);

                TextBoxWithLabel SpecialInstructions = (TextBoxWithLabel)e.Item.FindControl("SpecialInstructions");
                HtmlGenericControl SIContainer = (HtmlGenericControl)e.Item.FindControl("SIContainer");
                js.AppendFormat("{0}|", SIContainer.ClientID);

                js.AppendFormat("{0}|", SpecialInstructions.BoxClientId);

                #region inventoryInformation

                // The quantity box starts disabled; the client enables it when the resource is
                // ticked.
                quantity.Attributes.Add("disabled", "disabled");

                js.AppendFormat("{0}|", (Obbevo.Core.Utilities.GetBool(row["MaintainInventory"]) ? "1" : "0"));
                js.Append(string.Format("{0}|", row["QuantityAvailable"].ToString()));
                js.AppendFormat("{0}|", (Obbevo.Core.Utilities.GetBool(row["BillingReferenceRequired"]) ? "1" : "0"));
		        js.AppendFormat("{0}|", (Obbevo.Core.Utilities.GetBool(row["PONumberRequired"]) ? "1" : "0"));
                // Pipes inside the description are replaced with a marker so they cannot split the
                // record; the client is expected to turn the marker back into '|'.
                js.Append(string.Format("{0}|", HttpUtility.HtmlDecode(row["ResourceDescription"].ToString().Replace("|", "!@##@!"))));
                String resourceCategoryTypeCode = row["ResourceCategoryTypeCode"].ToString();
                js.AppendFormat("{0}|", resourceCategoryTypeCode);

                #endregion inventoryInformation

                js.AppendFormat("{0}|", servicesBoxClientId);
                js.AppendFormat("{0}|", estimatedCountBoxClientId);
                js.AppendFormat("{0}|", row["QuickModeQuantityFlag"]);

                HtmlGenericControl RGC = (HtmlGenericControl)e.Item.FindControl("RGC");
                js.AppendFormat("{0}|", RGC.ClientID);
                js.AppendFormat("{0}|", row["MinQuantity"]);
                js.AppendFormat("{0}|", row["Serves"]);
                // An empty DefaultQuantity is sent as -99 so the client can tell "no default"
                // apart from a real value such as 0.
                js.AppendFormat("{0}|", ((row["DefaultQuantity"].ToString() == string.Empty) ? -99 : row["DefaultQuantity"]));
                js.AppendFormat("{0}|", serviceStartTimeBoxClientId);
                js.AppendFormat("{0}|", serviceEndTimeBoxClientId);
                // An empty alert is sent as a single space so the field is never zero-length;
                // pipes are replaced with the same marker as in the description.
                js.AppendFormat("{0}|", string.IsNullOrEmpty(row["Alert"].ToString()) ? " " : HttpContext.Current.Server.HtmlDecode(row["Alert"].ToString().Replace("|", "!@##@!")));
                js.AppendFormat("{0}|", Obbevo.Core.Utilities.GetBool(row["WebHideSpecialInstructions"]) ? "1" : "0");

                SpecialInstructions.Box.Attributes.Add("disabled", "disabled");

                //Packages logic below

                HtmlGenericControl RP = (HtmlGenericControl)e.Item.FindControl("RP");
                // Items without an RP control get no package field at all, so the record then ends
                // with the trailing '|' of the previous field.
                if (RP != null)
                {
                    // For a package, the last field lists its member resource ids joined by
                    // commas, e.g. "12,15,20"; otherwise it is a single space.
                    if (Utilities.GetInt(row["PackageId"]) > 0)
                    {
                        RP.Visible = true;
                        Repeater RPR2 = (Repeater)e.Item.FindControl("RPR");
                        DataView dtView2 = new DataView(packageResources, "PackageResourceId = " + row["resourceId"].ToString(), "Sequence ASC, ResourceDescription", DataViewRowState.CurrentRows);
                        RPR2.DataSource = dtView2;
                        RPR2.DataBind();

                        string packagedResourceIds = "";
                        int i = 0;

                        foreach(DataRowView packageResource in dtView2)
                        {
                            if (i == 0)
                            {
                                packagedResourceIds += packageResource["ResourceId"].ToString();
                            }
                            else
                            {
                                packagedResourceIds = packagedResourceIds + "," + packageResource["ResourceId"].ToString();
                            }
                            i++;
                        }

                        // This field has no trailing '|', as it is the last one in the record.
                        js.AppendFormat("{0}", packagedResourceIds);
                    }
                    else
                    {
                        RP.Visible = false;
                        js.Append(" ");
                    }
                }
            }

            return js;
        }

        /// <summary>
        /// Builds a JSON string array populated with the objects in a List.
        /// </summary>
        /// <param name="buildFrom">The build from.</param>
        /// <returns></returns>
        public static string BuildJsStringForObject(List<string> buildFrom)
        {
            StringBuilder js = new StringBuilder();

            foreach (string s in buildFrom)
            {
                js.AppendFormat("{0}||", s);
            }

            // Drops the final "||" separator; e.g. ["a","b"] gives "a||b", and an empty list gives
            // an empty string.
            if (js.Length > 0)
            {
                js.Remove(js.Length - 2, 2);
            }

            return js.ToString();
        }

        /// <summary>
        /// Serializes an object to a base-64 string.
        /// </summary>
        /// <typeparam name="T">Type of object being serialized.</typeparam>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public static string SerializeObject<T>(T o)
        {
            // Any failure in serialization returns an empty string instead of throwing, so callers
            // cannot tell a failure apart from empty output.
            try
            {
                MemoryStream stream = new MemoryStream();
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                serializer.WriteObject(stream, o);
                byte[] fromStream = stream.ToArray();
                stream.Close();
                stream.Dispose();

                return Convert.ToBase64String(fromStream);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Deserializes an object from a base-64 string.
        /// </summary>
        /// <typeparam name="T">Type of object to return.</typeparam>
        /// <param name="base64String">The base-64 string.</param>
        /// <returns></returns>
        public static T DeserializeObject<T>(string base64String)
        {
            // Invalid base-64 or data that does not match T returns default(T), which is null for
            // reference types.
            try
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64String)))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                    return (T)serializer.ReadObject(stream);
                }
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Gets the label for the contact name based on whether a course id was included in the query string.
        /// </summary>
        /// <param name="courseId">The course id.</param>
        /// <returns>Instructor or first contact title</returns>
        public static string GetContactLabel(object courseId)
        {
            // A positive course id selects the instructor label; zero, negative or unparseable ids
            // fall back to the contact-name label.
            if (Utilities.GetInt(courseId) > 0)
            {
                return ScreenText.Instructor;
            }
            else
            {
                return string.Format(CultureInfo.CurrentCulture, ScreenText.ContactName, EmsParameters.FirstContactTitle);
            }
        }

        /// <summary>
        /// Loads a label, configured with LabelTranslator, and fetches the label from the Resources file based on the key given. If not found, the label from the database will be shown. 
        /// </summary>
        /// <param name="labelFromDatabase">The label from the database.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public static string GetLabelFromResource(object labelFromDatabase, string key)
        {
            // The resource text takes priority; the database label is used only when the key is
            // missing or maps to an empty string.
            string labelFromResource = ScreenText.ResourceManager.GetString(key);

            if (string.IsNullOrEmpty(labelFromResource))
            {
                // labelFromDatabase must not be null here, or ToString throws.
                return labelFromDatabase.ToString();
            }
            else
            {
                return labelFromResource;
            }
        }

        /// <summary>
        /// Gets the string from parameter object.
        /// </summary>
        /// <param name="keyLookup">The key lookup.</param>
        /// <param name="parameterKeys">The parameter keys.</param>
        /// <param name="ParameterObject">The parameter object.</param>
        /// <returns></returns>
        public static string GetStringFromParameterObject(string keyLookup, string parameterKeys, IParameters ParameterObject)
        {
            // Without parameter keys nothing is formatted and an empty string is returned, even if
            // keyLookup holds text.
            if (!string.IsNullOrEmpty(parameterKeys))
            {
                string retVal = "";
                retVal = Utilities.SafeStringFormat(keyLookup, buildParametersFromKeys(parameterKeys, ParameterObject));
                return retVal;
            }
            else
            {
                return string.Empty;
            }
        }

        private static object[] buildParametersFromKeys(string parameterKeys, IParameters parameterObject)
        {
            if (parameterKeys == null)
            {
                parameterKeys = "";
            }
            // Each key fills one positional format argument in order, e.g. "A,B" yields {0}=value
            // of A and {1}=value of B, with "" for missing keys.
            string[] parmKeysSplit = parameterKeys.Split(',');
            object[] parameters = new object[parmKeysSplit.Length];
            for (int x = 0; x < parmKeysSplit.Length; x++)
            {
                parameters[x] = parameterObject.GetString(parmKeysSplit[x], "");
            }
            return parameters;
        }

        #region PlanAMeeting Weekly Calendar Helpers

        /// <summary>
        /// Variables needed for the FullCalendar Weekly Calendar
        /// </summary>
        /// <param name="page"></param>
        /// <param name="date"></param>
        public static void AddWeeklyCalVariables(Page page, DateTime date)
        {
            var dtFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;

            StringBuilder rawJs = new StringBuilder();

            //Building the JSON for the Calendar
            JsonBuilder js = new JsonBuilder();
            js.Append("switchDisplay", string.Format("{{ \"{0}\": 1, \"{1}\": 5, \"{2}\": 7, \"{3}\": 14 }}", ScreenText.OneDay, ScreenText.WorkWeek, ScreenText.FullWeek, ScreenText.TwoWeeks));
            js.Append("buttonText", string.Format("{{ \"today\": \"{0}\", \"lastWeek\":\"{1}\", \"nextWeek\":\"{2}\" }}", ScreenText.Today, ScreenText.Previous, ScreenText.Next));
            // The invariant culture fixes this date's format for the client regardless of the
            // current culture.
            js.Append("date", date.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture));

            StringBuilder sb = new StringBuilder();

            // Month Names
            sb.AppendFormat("longMonths: [");
            // Thirteen month names are read because DateTimeFormatInfo has a thirteenth month
            // slot, which is an empty string in 12-month calendars.
            for (int i = 1; i <= 13; i++)
            {
                // Single quotes are escaped because each name is placed inside a single-quoted
                // script string.
                sb.AppendFormat("'{0}'", dtFormatInfo.GetMonthName(i).Replace("'", "\\'"));
                if (i < 13) sb.Append(",");
            }
            sb.AppendFormat("]");
            js.Append("longMonths", sb.ToString());

            sb.Length = 0;
            sb.AppendFormat("shortMonths: [");
            for (int i = 1; i <= 13; i++)
            {
                sb.AppendFormat("'{0}'", dtFormatInfo.GetAbbreviatedMonthName(i).Replace("'", "\\'"));
                if (i < 13) sb.Append(",");
            }
            sb.AppendFormat("]");
            js.Append("shortMonths", sb.ToString());

            // Day Names
            sb.Length = 0;
            sb.AppendFormat("longDays: [");
            // DayOfWeek 0 is Sunday, so both day arrays start on Sunday.
            for (int i = 0; i < 7; i++)
            {
                sb.AppendFormat("'{0}'", dtFormatInfo.GetDayName((DayOfWeek)i).Replace("'", "\\'"));
                if (i < 6) sb.Append(",");
            }
            sb.AppendFormat("]");
            js.Append("longDays", sb.ToString());

            sb.Length = 0;
            sb.AppendFormat("shortDays: [");
            for (int i = 0; i < 7; i++)
            {
                sb.AppendFormat("'{0}'", dtFormatInfo.GetAbbreviatedDayName((DayOfWeek)i).Replace("'", "\\'"));
                if (i < 6) sb.Append(",");
            }
            sb.AppendFormat("]");
            js.Append("shortDays", sb.ToString());

            // The calendar uses 24-hour time when the culture's short time pattern contains an 'H'
            // hour specifier.
            js.Append("use24Hour", dtFormatInfo.ShortTimePattern.IndexOf('H') >= 0);

            rawJs.AppendFormat("Obbevo.CalVars = {0};", js);
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), "calVars", rawJs.ToString(), true);
        }

        /// <summary>
        /// Returns a string containing all bookings and holiday information in a JSON format for the Weekly Calendar
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="page"></param>
        /// <param name="includeLinkToResSummary"></param>
        /// <param name="useReservedTime"></param>
        /// <returns></returns>
        public static string BuildBookingsAndHoldiaysForWeeklyCal(DataSet ds, BasePage page, bool includeLinkToResSummary, bool useReservedTime)
        {
            #region Filling the Bookings, Holidays and Holiday messages

            BookingsCollection bc = new BookingsCollection();
            bc.LoadCollectionFromTable(ds.Tables[0]);

            StringBuilder sb = new StringBuilder();
            sb.Append("[");

            int bCount = 0;

            // Start and end are sent as milliseconds since 1970-01-01, the base used by script
            // Date values; e.g. 1970-01-02 00:00 gives 86400000.
            DateTime jsBaseDate = new DateTime(1970, 1, 1);

            foreach (Booking b in bc)
            {
                page.QSBuilder["ReservationId"] = b.ReservationId.ToString(CultureInfo.InvariantCulture);

                JsonBuilder js = new JsonBuilder();
                js.Append("id", b.ReservationId);

                TimeSpan ts = new TimeSpan();

                // Reserved time uses the booking's GMT times; otherwise the event's GMT times are
                // used.
                if (useReservedTime)
                {
                    ts = b.GmtStart.Subtract(jsBaseDate);
                    js.Append("start", ts.TotalMilliseconds.ToString());
                    ts = b.GmtEnd.Subtract(jsBaseDate);
                    js.Append("end", ts.TotalMilliseconds.ToString());
                }
                else
                {
                    ts = b.EventGmtStart.Subtract(jsBaseDate);
                    js.Append("start", ts.TotalMilliseconds.ToString());
                    ts = b.EventGmtEnd.Subtract(jsBaseDate);
                    js.Append("end", ts.TotalMilliseconds.ToString());
                }

                js.Append("title", b.EventName);
                js.Append("location", b.LocationDisplay);
                js.Append("timezoneOffset", b.TimeZoneOffset);
                if (includeLinkToResSummary)
                {
                    js.Append("qs", page.QSBuilder.EncryptedString);
                }
                else
                {
                    js.Append("qs", string.Empty);
                }

                // A comma is written before every booking except the first, giving a valid array;
                // with no bookings the result is "[]".
                if (bCount > 0)
                {
                    sb.AppendFormat(",{0}", js);
                }
                else
                {
                    sb.Append(js);
                }

                bCount++;
            }

            sb.Append("]");

            HolidaysCollection hc = new HolidaysCollection();
            hc.LoadCollectionFromTable(ds.Tables[1]);

            // save in the session to retrieve for tip messages.
            page.Session["WeeklyBookHolidays"] = hc;

            //Do the actual JSON assembly for last bit of holiday information (background highlighting)
            JsonBuilder jb = new JsonBuilder();
            jb.Append("events", sb.ToString());
            jb.Append("holidays", hc.ToDateJsonString());

            #endregion

            return jb.ToString();
        }

        /// <summary>
        /// Returns a string containing the content for the tip box on the calendar
        /// </summary>
        /// <param name="tipItemId"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public static string GetTip(string tipItemId, BasePage page)
        {
            // The tip id is a type letter, then '|', then the data; a holiday id must have a date
            // after the pipe or the index read throws.
            string[] splitTipItemId = tipItemId.Split('|');
            JsonBuilder jb = new JsonBuilder();

            string startString = splitTipItemId[0];

            switch (startString)
            {
                // Holiday Tip
                case "d":

                    // If the session entry is missing or not a HolidaysCollection, hc is null and
                    // the next call throws.
                    HolidaysCollection hc = page.Session["WeeklyBookHolidays"] as HolidaysCollection;

                    jb.Append("tipHtml", hc.GetTipHtml(Utilities.GetLocalizedDate(splitTipItemId[1])));
                    jb.Append("tipTitle", ScreenText.Holidays);

                    break;

                // Booking and other tip types add nothing, so an empty JSON object is returned for
                // them.
                case "b":
                case "w":
                    break;
            }

            return jb.ToString();
        }

        #endregion
    }
}
