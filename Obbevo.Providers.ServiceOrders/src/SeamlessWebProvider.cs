/*
 * Implements the external service provider for one service. Initialize copies configured format
 * strings, field lists and Triple DES settings into fields, so it has to run before the other
 * members, which read those fields. Add and edit calls fill composite format strings with values
 * looked up first in the first row of the DataSet's first table, then in emsData. A token built
 * from the current time and UserKey is encrypted, hex-encoded and appended to the add action and
 * the edit call. Reference, description and delivery time are parsed from the XML held in
 * emsData["Response"].
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration.Provider;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.IO;
using Obbevo.Providers.ServiceOrders.Configuration;
using System.Xml;
using System.Resources;
using System.Data;
using System.Globalization;
using System.Web;

namespace Obbevo.Providers.ServiceOrders
{
   public class SeamlessWebProvider : ExternalServiceProvider
   {
      /// <summary>
      /// Key and IV are kept as hex text and decoded on each encryption. Triple DES takes a 16 or
      /// 24 byte key and an 8 byte IV, which is 32 or 48 hex digits and 16 hex digits.
      /// </summary>
      private string _secretKey;
      private string _secretIV;
      /// <summary>
      /// Composite format whose {0} receives the hex ciphertext.
      /// </summary>
      private string _secretFormat;
      private CipherMode _cipherMode;
      private PaddingMode _paddingMode;
      /// <summary>
      /// HTML format whose placeholders are filled, in order, by the comma-separated field names in
      /// _addCallDataFields.
      /// </summary>
      private string _formDataFields;
      private string _addCallDataFields;
      private string _addCallAction;
      /// <summary>
      /// Same pairing for the edit call: the placeholders in _editCallFormat take the values named
      /// in _editCallDataFields.
      /// </summary>
      private string _editCallFormat;
      private string _editCallDataFields;

      public override Dictionary<string, string> AddCallFormFields(DataSet emsDataFromDB, Dictionary<string, object> emsData)
      {
         Dictionary<string, string> retval = new Dictionary<string, string>();
         // Example: with fields "A,B" the arguments are [value of A, value of B] for {0} and {1}.
         // A field found nowhere gives null, which string.Format renders as empty text.
         retval.Add("formHtml", string.Format(CultureInfo.CurrentCulture, _formDataFields, buildFormatArgs(_addCallDataFields, emsDataFromDB.Tables[0], emsData)));
         return retval;
      }

      private object[] buildFormatArgs(string dataFields, DataTable dt, Dictionary<string, object> emsData)
      {
         // Names are not trimmed, so "A, B" looks up " B" with its leading space.
         string[] fieldNames = dataFields.Split(new char[] { ',' });
         object[] args = new object[fieldNames.Length];
         for (int i = 0; i < fieldNames.Length; i++)
         {
            args[i] = getValueFromData(dt, emsData, fieldNames[i], true);
         }
         return args;
      }

      private object getValueFromData(DataTable dt, Dictionary<string, object> emsData, string fieldName, bool encode)
      {
         // The table's first row wins over emsData when both hold the field. Rows[0] throws if the
         // table has no rows.
         if (dt.Columns.Contains(fieldName))
         {
            if ((dt.Columns[fieldName].DataType == typeof(string)) && encode)
            {
               // Only string columns are encoded. A DBNull value becomes empty text through
               // ToString.
               return HttpUtility.HtmlEncode(dt.Rows[0][fieldName].ToString());
            }
            return dt.Rows[0][fieldName];
         }
         else if (emsData.ContainsKey(fieldName))
         {
            object val = emsData[fieldName];
            if ((val is string) && encode)
            {
               val = HttpUtility.HtmlEncode(val.ToString());
            }
            return val;
         }
         // Null when neither source has the field. Callers that call ToString on the result, as
         // for UserKey, then throw NullReferenceException.
         return null;
      }

      public override string AddCallFormAction(DataSet emsDataFromDb, Dictionary<string, object> emsData)
      {
         // The action is followed directly by the token. UserKey is fetched with encode false, so
         // the raw value is encrypted.
         return string.Format(CultureInfo.InvariantCulture, "{0}{1}", _addCallAction, buildSecretFormat(getValueFromData(emsDataFromDb.Tables[0], emsData, "UserKey", false).ToString()));
      }

      private string buildSecretFormat(string toEncode)
      {
         // Plaintext is the local time in the current culture's default format, a pipe, then the
         // key. For example, key 42 gives the time text followed by "|42".
         string date = string.Format("{0}|{1}", DateTime.Now.ToString(), toEncode);
         return string.Format(CultureInfo.InvariantCulture, _secretFormat, encodeSecretToHex(date));
      }

      public override string GetExternalReference(Dictionary<string, object> emsData)
      {
         XmlNode rootNode = rootNodeFromResponseDocument(emsData);
         // The XPath matches the first order element under any SeamlessWeb element. A missing node
         // or orderId attribute throws NullReferenceException.
         return rootNode.SelectSingleNode("//SeamlessWeb//order").Attributes["orderId"].Value;
      }

      public override string GetOrderDescription(Dictionary<string, object> emsData, ResourceManager resources)
      {
         // Lines end with "\n\r" in that order. The repeated {1} after the total and the vendor
         // adds a blank line.
         string newLine = "\n\r";
         XmlNode rootNode = rootNodeFromResponseDocument(emsData);

         XmlNode orderNode = rootNode.SelectSingleNode("//SeamlessWeb//order");
         XmlNode vendorNode = rootNode.SelectSingleNode("//SeamlessWeb//vendor");

         StringBuilder retVal = new StringBuilder();
         // Each line is a resource label, a space, then the attribute value. A missing attribute
         // throws NullReferenceException, while a missing resource key leaves the label empty.
         retVal.AppendFormat("{2} {0}{1}", orderNode.Attributes["requestedDeliveryTime"].Value, newLine, resources.GetString("RequestedDeliveryTime"));
         retVal.AppendFormat("{2} {0}{1}{1}", orderNode.Attributes["GrandTotalAmount"].Value, newLine, resources.GetString("GrandTotalAmount"));
         retVal.AppendFormat("{2} {0}{1}{1}", vendorNode.Attributes["name"].Value, newLine, resources.GetString("Vendor"));
         retVal.AppendFormat("{2} {0}{1}", orderNode.Attributes["orderEditCutOffTime"].Value, newLine, resources.GetString("OrderEditCutoffTime"));
         retVal.AppendFormat("{2} {0}{1}", orderNode.Attributes["orderDescription"].Value, newLine, resources.GetString("OrderDescription"));
         return retVal.ToString();
      }

      public override DateTime GetServiceOrderTime(Dictionary<string, object> emsData)
      {
         XmlNode rootNode = rootNodeFromResponseDocument(emsData);

         return Obbevo.Core.Utilities.GetDate(rootNode.SelectSingleNode("//SeamlessWeb//order").Attributes["requestedDeliveryTime"].Value);
      }

      private XmlNode rootNodeFromResponseDocument(Dictionary<string, object> emsData)
      {
         // Leading whitespace is trimmed because LoadXml rejects text before an XML declaration. A
         // missing Response key throws KeyNotFoundException.
         string responseStr = emsData["Response"].ToString().TrimStart();

         XmlDocument responseDoc = new XmlDocument();
         // With a null resolver, loading does not fetch external DTDs or entities.
         responseDoc.XmlResolver = null;
         responseDoc.LoadXml(responseStr);

         return responseDoc.DocumentElement;
      }

      public override string GetOrderEditGetCall(DataSet emsDataFromDB, Dictionary<string, object> emsData)
      {
         // Unlike the add form, the edit string is formatted with the invariant culture. The token
         // is appended last, as in AddCallFormAction.
         string secretFormat = buildSecretFormat(getValueFromData(emsDataFromDB.Tables[0], emsData, "UserKey", false).ToString());
         string editCallStr = string.Format(CultureInfo.InvariantCulture, _editCallFormat, buildFormatArgs(_editCallDataFields, emsDataFromDB.Tables[0], emsData));
         return string.Format(CultureInfo.InvariantCulture, "{0}{1}", editCallStr, secretFormat);
      }

      /// <summary>
      /// Call styles are fixed: add posts a form, edit issues a GET, and cancel uses a web service.
      /// </summary>
      public override ProviderCallTypes AddCallType
      {
         get { return ProviderCallTypes.PostForm; }
      }

      public override ProviderCallTypes EditCallType
      {
         get { return ProviderCallTypes.GetCall; }
      }

      public override ProviderCallTypes CancelCallType
      {
         get { return ProviderCallTypes.WebService; }
      }

      /// <summary>
      /// Each recognised attribute is copied to a field and then removed, so anything left over can
      /// be reported as unrecognised.
      /// </summary>
      public override void Initialize(string name, NameValueCollection config)
      {
         // Verify that config isn't null
         if (config == null)
            throw new ArgumentNullException("config");

         // Assign the provider a default name if it doesn't have one
         if (string.IsNullOrEmpty(name))
            name = "SeamlessWebProvider";

         // Make sure we have a default description attribute
         if (string.IsNullOrEmpty(config["description"]))
         {
            // Remove comes first because NameValueCollection.Add appends to an existing key rather
            // than replacing it.
            config.Remove("description");
            config.Add("description", "Provider to support interaction with Seamless Web Catering solution");
         }

         // Initialize the abstract base class
         base.Initialize(name, config);

         // An empty or absent attribute leaves the field null, yet the key is still removed.
         if (!string.IsNullOrEmpty(config["secretKey"]))
            _secretKey = config["secretKey"];
         config.Remove("secretKey");

         if (!string.IsNullOrEmpty(config["secretIV"]))
            _secretIV = config["secretIV"];
         config.Remove("secretIV");

         if (!string.IsNullOrEmpty(config["secretFormat"]))
            _secretFormat = config["secretFormat"];
         config.Remove("secretFormat");

         // Enum.Parse throws ArgumentException on an unknown name. Without the attribute, the mode
         // stays at the default value 0.
         if (!string.IsNullOrEmpty(config["cipherMode"]))
            _cipherMode = (CipherMode)Enum.Parse(typeof(System.Security.Cryptography.CipherMode), config["cipherMode"]);
         config.Remove("cipherMode");

         if (!string.IsNullOrEmpty(config["paddingMode"]))
            _paddingMode = (PaddingMode)Enum.Parse(typeof(System.Security.Cryptography.PaddingMode), config["paddingMode"]);
         config.Remove("paddingMode");


         if (!string.IsNullOrEmpty(config["addCallFormData"]))
            _formDataFields = config["addCallFormData"];
         config.Remove("addCallFormData");

         if (!string.IsNullOrEmpty(config["addCallDataFields"]))
            _addCallDataFields = config["addCallDataFields"];
         config.Remove("addCallDataFields");

         if (!string.IsNullOrEmpty(config["addCallAction"]))
            _addCallAction = config["addCallAction"];
         config.Remove("addCallAction");

         if (!string.IsNullOrEmpty(config["editCallFormat"]))
            _editCallFormat = config["editCallFormat"];
         config.Remove("editCallFormat");

         if (!string.IsNullOrEmpty(config["editCallDataFields"]))
            _editCallDataFields = config["editCallDataFields"];
         config.Remove("editCallDataFields");


         // Only the first leftover key is named in the exception, and a null key is skipped.
         if (config.Count > 0)
         {
            string attribUnrecognized = config.GetKey(0);
            if (!string.IsNullOrEmpty(attribUnrecognized))
               throw new ProviderException("Unrecognized attribute: " + attribUnrecognized);
         }
      }

      /// <summary>
      /// Empty text comes back for null or empty input, though buildSecretFormat always passes at
      /// least the time and the pipe.
      /// </summary>
      private string encodeSecretToHex(string secret)
      {
         if (!string.IsNullOrEmpty(secret))
         {
            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Mode = _cipherMode;
            tdes.Padding = _paddingMode;

            using (MemoryStream ms = new MemoryStream())
            {
               // Writes flow from StreamWriter through CryptoStream into MemoryStream, and the
               // writer encodes as UTF-8. CreateEncryptor rejects a key or IV of the wrong length.
               using (CryptoStream cs = new CryptoStream(ms, tdes.CreateEncryptor(hexStringToBytes(_secretKey), hexStringToBytes(_secretIV)), CryptoStreamMode.Write))
               {
                  using (StreamWriter sw = new StreamWriter(cs))
                  {
                     sw.Write(secret);
                     sw.Flush();
                     // FlushFinalBlock pads and encrypts the last partial block, so it must follow
                     // sw.Flush and precede reading ms.
                     cs.FlushFinalBlock();
                     ms.Flush();
                     // GetBuffer can be longer than the data written, so ms.Length bounds the
                     // conversion. Returning inside the usings still disposes all three streams.
                     return bytesToHexString(ms.GetBuffer(), ms.Length);
                  }
               }
            }
         }
         return string.Empty;
      }

      private static string bytesToHexString(byte[] bytes, long length)
      {
         // Each byte becomes two lowercase hex digits; for example, 0x0A gives "0a".
         StringBuilder sb = new StringBuilder(bytes.Length);
         for (int i = 0; i < length; i++)
         {
            sb.Append(bytes[i].ToString("x2"));
         }

         return sb.ToString();
      }

      private static byte[] hexStringToBytes(string hexString)
      {
         if (hexString == null)
            return null;
         int hexStringLength = hexString.Length;
         // Null and odd-length input yield null instead of throwing.
         if (hexStringLength % 2 == 1)
            return null;
         int arraySize = hexStringLength / 2;
         byte[] hexArray = new byte[arraySize];

         for (int i = 0; i != arraySize; i++)
         {
            // Each pair of digits forms one byte; for example, "1f" gives 31. A non-hex pair
            // throws FormatException.
            hexArray[i] = (byte)int.Parse(hexString.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
         }

         return hexArray;
      }
   }
}
