/*
 * Narrows ProviderCollection to ExternalServiceProvider instances. Add rejects null and other
 * provider types, so the typed indexer's cast holds for every stored item.
 */
using System;
using System.Configuration.Provider;

namespace Obbevo.Providers.ServiceOrders
{
   public class ExternalServiceProviderCollection : ProviderCollection
   {
      public new ExternalServiceProvider this[string name]
      {
         get
         {
            // A name with no registered provider yields null from the base indexer, and the cast
            // passes that null through.
            return (ExternalServiceProvider)base[name];
         }
      }

      public override void Add(ProviderBase provider)
      {
         if (provider == null)
         {
            throw new ArgumentNullException("provider");
         }
         if (!(provider is ExternalServiceProvider))
         {
            throw new ArgumentException("Provider must implement Obbevo.Providers.ServiceOrders.ExternalServiceOrderProvider");
         }
         base.Add(provider);
      }

   }
}
