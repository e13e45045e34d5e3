/*
 * Defines what every external service-order provider has to supply on top of ProviderBase. It
 * builds form fields, a form action and an edit GET-call string from a database DataSet plus a
 * loose emsData dictionary. It names the ProviderCallTypes used for add, edit and cancel, and
 * reads the external reference, description and order time from emsData.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Provider;
using System.Data;
using System.Resources;

namespace Obbevo.Providers.ServiceOrders
{
   public abstract class ExternalServiceProvider : ProviderBase
   {
      public abstract Dictionary<string, string> AddCallFormFields(DataSet emsDataFromDB, Dictionary<string, object> emsData);
      public abstract string AddCallFormAction(DataSet emsDataFromDB, Dictionary<string, object> emsData);
      public abstract ProviderCallTypes AddCallType{get;}
      public abstract ProviderCallTypes EditCallType{get;}
      public abstract ProviderCallTypes CancelCallType { get;}
      public abstract string GetExternalReference(Dictionary<string, object> emsData);
      public abstract string GetOrderDescription(Dictionary<string, object> emsData, ResourceManager resources);
      public abstract DateTime GetServiceOrderTime(Dictionary<string, object> emsData);
      public abstract string GetOrderEditGetCall(DataSet emsDataFromDB, Dictionary<string, object> emsData);
   }
}
