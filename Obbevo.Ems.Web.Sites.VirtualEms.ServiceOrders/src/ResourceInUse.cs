/*
 * Records quantities of a resource that are in use over time windows, and sums how much is in use
 * at a given moment. Load appends one entry per row from the QuantityInUse, StartTime and EndTime
 * columns. QuantityInUseForTime adds up the entries whose window covers a time, and RemovePast
 * drops entries that ended before a time.
 */
using Obbevo.Core;
using System;
using System.Collections.Generic;
using System.Data;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders{
    public struct ResourceInUse{
        public double QuantityInUse;
        public DateTime GmtStart;
        public DateTime GmtEnd;
        public ResourceInUse(double quantityInUse, DateTime gmtStart, DateTime gmtEnd)
        {
            this.QuantityInUse = quantityInUse;
            this.GmtStart = gmtStart;
            this.GmtEnd = gmtEnd;
        }
    }

    public class ResourcesInUseCollection : List<ResourceInUse>
    {
        public double QuantityInUseForTime(DateTime time)
        {
            // The window includes its start but not its end. With a window from 9:00 to 10:00, a
            // time of 10:00 is not counted.
            List<ResourceInUse> resourcesInUse = this.FindAll(item => time >= item.GmtStart && time < item.GmtEnd);
            double quantityInUse = 0;
            foreach (ResourceInUse resourceInUse in resourcesInUse)
            {
                quantityInUse += resourceInUse.QuantityInUse;
            }

            return quantityInUse;
        }

        public void RemovePast(DateTime time)
        {
            // The comparison is strict, so an entry ending exactly at the given time is kept.
            this.RemoveAll(item => time > item.GmtEnd);
        }

        public void Load(DataView data)
        {
            foreach (DataRowView item in data)
            {
                this.Add(new ResourceInUse(Utilities.GetDouble(item["QuantityInUse"]), Utilities.GetDate(item["StartTime"]), Utilities.GetDate(item["EndTime"])));
            }
        }
    }
}
