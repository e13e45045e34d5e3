/*
 * Holds the detail lines of a service order. It loads them from a DataView, links package parents
 * to their children, finds a detail by resource and writes the list as a "sods" XML element. The
 * four-argument load gives each detail the edit flag and the resource group and item tables, then
 * links packages. The one-argument load builds details from rows alone and does no linking.
 * ServiceOrdersCollection uses the four-argument load for each order it reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders
{
    [Serializable]
    public class ServiceOrderDetailsCollection : List<ServiceOrderDetail>
    {

        public ServiceOrderDetailsCollection() { }

        /// <summary>
        /// Adds the details in the view's current order, after anything already in the collection.
        /// </summary>
        public virtual void LoadCollectionFromTable(DataView serviceOrderDetails)
        {
            if (serviceOrderDetails == null)
            {
                throw new ArgumentNullException("serviceOrderDetails", "Table cannot be null");
            }

            int rowCount = serviceOrderDetails.Count;

            for (int i = 0; i < rowCount; i++)
            {
                this.Add(new ServiceOrderDetail(serviceOrderDetails[i]));
            }
        }

        public virtual void LoadCollectionFromTable(DataView serviceOrderDetails, bool editAllowed, DataTable resourceGroups, DataTable resourceItems)
        {
            if (serviceOrderDetails == null)
            {
                throw new ArgumentNullException("serviceOrderDetails", "Table cannot be null");
            }

            int rowCount = serviceOrderDetails.Count;

            for (int i = 0; i < rowCount; i++)
            {
                this.Add(new ServiceOrderDetail(serviceOrderDetails[i], editAllowed, resourceGroups, resourceItems));
            }

            this.SetPackageResourceCollections();
        }

        public ServiceOrderDetail ContainsResource(int resourceId)
        {
            return ServiceOrderDetailsCollection.ContainsResource(resourceId, this);
        }

        /// <summary>
        /// Returns the first match whose PackageResourceId is 0, so a resource that appears only
        /// inside a package is not found. Returns null when there is no match.
        /// </summary>
        public static ServiceOrderDetail ContainsResource(int resourceId, List<ServiceOrderDetail> sodList)
        {
            foreach (ServiceOrderDetail sod in sodList)
            {
                if (sod.ResourceId == resourceId && sod.PackageResourceId == 0)
                {
                    return sod;
                }
            }
            return null;
        }


        /// <summary>
        /// For each detail with a positive Id, every detail whose PackageSodId equals that Id is
        /// added to its PackageResources. Details with Id 0 or less never collect children. The
        /// work grows with the square of the count, and calling this method again adds each child a
        /// second time.
        /// </summary>
        public void SetPackageResourceCollections()
        {
            foreach (ServiceOrderDetail sod in this)
            {
                if (sod.Id > 0)
                {
                    for (int i = 0; i < this.Count; i++ )
                    {
                        if (this[i].PackageSodId == sod.Id)
                        {
                            sod.PackageResources.Add(this[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids are positions 0, 1, 2 and so on. Each ri element repeats its parent's position as
        /// sodId, which is what ties items to their sod.
        /// </summary>
        public string ToXml()
        {
            int i = 0;
            System.Text.StringBuilder xmlStr = new StringBuilder();
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(new System.IO.StringWriter(xmlStr, System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteStartElement("sods");
            // Sequence numbers go 100, 200, 300 in list order, whatever SeqNo the details had.
            int seqNo = 100;
            foreach (ServiceOrderDetail sod in this)
            {
                writer.WriteStartElement("sod");
                writer.WriteAttributeString("id", i.ToString(System.Globalization.CultureInfo.InvariantCulture)); //Need a unique identifier for sods
                writer.WriteAttributeString("seqNo", seqNo.ToString(System.Globalization.CultureInfo.InvariantCulture)); //Need a unique identifier for sods
                writer.WriteAttributeString("resourceId", sod.ResourceId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("quantity", sod.Quantity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("specialInstructions", sod.SpecialInstructions);
                writer.WriteAttributeString("packageResourceId", sod.PackageResourceId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("isVC", sod.IsVideoConference ? "1" : "0");
                writer.WriteStartElement("ris");
                foreach (int resourceItemId in sod.ResourceItems)
                {
                    writer.WriteStartElement("ri");
                    writer.WriteAttributeString("sodId", i.ToString()); //Need an identifier on the items to let nodes belong to their sods
                    writer.WriteAttributeString("id", resourceItemId.ToString());
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
                seqNo = seqNo + 100;
                i++;
            }
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();

            return xmlStr.ToString();
        }
    }

}
