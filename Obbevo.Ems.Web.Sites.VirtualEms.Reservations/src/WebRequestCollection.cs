/*
 * Builds a list of WebRequest-derived objects from a DataTable, creating each with its
 * parameterless constructor, loading one row into it and appending in row order. A null table
 * throws; existing items are kept.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Reservations
{
    public class WebRequestCollection<T> : List<T> where T : WebRequest, new()
    {
        public void LoadCollectionFromTable(DataTable webRequests)
        {
            if (webRequests == null)
                throw new ArgumentNullException("webRequests", "DataTable cannot be null");

            foreach (DataRow dataRow in webRequests.Rows)
            {
                T webRequest = new T();
                webRequest.Load(dataRow);
                base.Add(webRequest);
            }
           
        }
    }
}
