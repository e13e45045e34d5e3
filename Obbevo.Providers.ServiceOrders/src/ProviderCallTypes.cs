/*
 * Lists the call styles a provider uses, numbered from 1.
 */
namespace Obbevo.Providers.ServiceOrders
{
   public enum ProviderCallTypes
   {
      PostForm = 1,
      WebService,
      GetCall
   }
}
