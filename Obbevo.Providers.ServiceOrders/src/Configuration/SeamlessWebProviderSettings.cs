/*
 * Reads the configuration section registered under SECTION_NAME as SeamlessWebProviderSettings,
 * either from a supplied IConfigurationSource or from the application configuration.
 */
using Obbevo.Core.Configuration;
using System.Configuration;

namespace Obbevo.Providers.ServiceOrders.Configuration
{
   public class SeamlessWebProviderSettings : SerializableConfigurationSection
   {
      public const string SECTION_NAME = "seamlessWebConfiguration";

      public static SeamlessWebProviderSettings GetSeamlessWebSettings(IConfigurationSource configurationSource)
      {
          return (SeamlessWebProviderSettings)configurationSource.GetSection(SECTION_NAME);
      }
      
      public static SeamlessWebProviderSettings GetSeamlessWebSettings()
      {
          // Unlike the overload above, which throws InvalidCastException, this returns null when
          // the section has another type.
          return ConfigurationManager.GetSection(SECTION_NAME) as SeamlessWebProviderSettings;
      }
   }
}
