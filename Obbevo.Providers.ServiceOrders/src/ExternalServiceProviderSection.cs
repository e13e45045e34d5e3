using System.Configuration;
using System.Web;
using System.Web.Configuration;

namespace Obbevo.Providers.ServiceOrders
{
   /// <summary>
   /// Wraps the config attributes for the External Calls Configuration Section
   /// </summary>
   public class ExternalServiceProviderSection : ConfigurationSection
   {
      /// <summary>The Providers node for the section.</summary>
      [ConfigurationProperty("providers")]
      public ProviderSettingsCollection Providers
      {
         get
         {
            return (ProviderSettingsCollection)base["providers"];
         }
      }

      [StringValidator(MinLength = 1), ConfigurationProperty("defaultProvider", DefaultValue = "SeamlessWebProvider")]
      public string DefaultProvider
      {
         get
         {
            return (string)base["defaultProvider"];
         }
         set
         {
            base["defaultProvider"] = value;
         }
      }

   }
}
