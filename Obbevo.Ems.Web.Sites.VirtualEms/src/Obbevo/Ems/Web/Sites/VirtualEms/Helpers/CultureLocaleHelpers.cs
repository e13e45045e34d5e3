using System;
using System.Web;
using System.Globalization;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Helpers
{
   /// <summary>
   /// Works out clock format from the browser's first Accept-Language entry.
   /// </summary>
   public class CultureLocaleHelpers
   {
      public static bool IsLocale24HrFormat(HttpRequest Request)
      {
         // Falls back to the 12-hour clock when no culture can be worked out.
         bool f24hr = false;

         // get a culture context so we can determine what locale we're in
         CultureInfo cultureInfo = GetRequestCulture(Request);

         if (cultureInfo != null) // dates are 24 hour when pm is NULL
         {
            // A culture with no PM designator is taken to use the 24-hour clock.
            f24hr = string.IsNullOrEmpty(cultureInfo.DateTimeFormat.PMDesignator);
         }
         return f24hr;
      }

      public static CultureInfo GetRequestCulture(HttpRequest Request)
      {
         // Returns null when there is no header, or when its first language is not a known culture
         // name.
         string browserLanguagePrefs = string.Empty;

         CultureInfo ci = null;  // return value

         // The requested languages are coming in in the form of
         // from header accept-language: en-US,en;q=0.8
         // which is passed to the Request as an array of languages
         // that precede with ";"

         if ((Request.UserLanguages != null) && (Request.UserLanguages.Length > 0))
         {
            // following only grabs the first value of the array based
            // on weight ordering specified in the header.
            browserLanguagePrefs = Request.UserLanguages[0];

            // user preferences pass a weight to each locale, we only need the language preference
            if (browserLanguagePrefs.Contains(";")) { browserLanguagePrefs = browserLanguagePrefs.Substring(0, browserLanguagePrefs.IndexOf(';')); }

            // FYI - this is the rfc 1766 specification for languages
            // c5 = Windows 98, WinNT 4.0 and Windows CE
            // LCID c5 = 1284
            // CHT, supporting a second language of en-GB
            // *6* = Windows 98, WinNT4.0
            // LCID *6* = 1030
            // zh-YUE	Cantonese at hant.tw
            // ko-KP	North Korean country
            // ko-KR	Korean country

            try
            {
               // Passing false ignores the server account's regional overrides, so the culture's
               // own defaults apply. An unknown name throws, and the catch leaves ci null.
               ci = new CultureInfo(browserLanguagePrefs, false);
            }
            catch (Exception) { }
         }

         return ci;
      }

      /// <summary>
      /// Returns an empty string both for an unknown culture and for a 24-hour culture, so callers
      /// cannot tell the two apart.
      /// </summary>
      public static String GetLocalePMFormat(HttpRequest Request)
      {
         string pm = string.Empty;

         CultureInfo ci = GetRequestCulture(Request);

         if (ci != null)
         {
            pm = ci.DateTimeFormat.PMDesignator;
         }

         return pm;
      }
   }
}
