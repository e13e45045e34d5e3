using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web.Security;

namespace Obbevo.Providers.ServiceOrders
{
   public sealed class ExternalServiceService
   {
      private static object _lock = new object();
      private static ExternalServiceProvider _provider = null;
      private static ExternalServiceProviderCollection _providers = null;

      public ExternalServiceProvider Provider
      {
         get
         {
            loadProviders();
            return _provider;
         }
      }

      public ExternalServiceProviderCollection Providers
      {
         get
         {
            loadProviders();
            return _providers;
         }
      }

      private static void loadProviders()
      {
         // Avoid claiming lock if providers are already loaded
         if (_provider == null)
         {
            lock (_lock)
            {
               // Do this again to make sure _provider is still null
               if (_provider == null)
               {
                  // Get a reference to the <externalServiceProviders> section
                  ExternalServiceProviderSection section = (ExternalServiceProviderSection)System.Web.Configuration.WebConfigurationManager.GetSection("system.web/externalServiceProviders");

                  // Load registered providers and point _provider to the default provider
                  _providers = new ExternalServiceProviderCollection();
                  ProvidersHelper.InstantiateProviders(section.Providers, _providers, typeof(ExternalServiceProvider));
                  _provider = _providers[section.DefaultProvider];
               }
            }
         }
      } //loadProviders

      public static ExternalServiceProvider GetProvider(string providerName)
      {
         loadProviders();
         return _providers[providerName];
      }
   }
}
