/*
 * Holds the service orders of one reservation. It loads them from a DataSet with the tables
 * ServiceOrders, ServiceOrderDetails, ResourceGroups and ResourceItems, and writes them as XML.
 * Loading builds each order from its row, attaches that order's details sorted by SeqNo with
 * packages linked, and numbers orders that share a category. ToXml writes an "sos" document in
 * which each order carries its UDF answers and, unless it is an ATT order, its detail lines. ATT
 * order details are written separately by AttendeesToXml.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Obbevo.Core;
using Obbevo.Ems.Configuration;

namespace Obbevo.Ems.Web.Sites.VirtualEms.ServiceOrders
{
    [Serializable]
    public class ServiceOrdersCollection : List<ServiceOrder>
    {
        public ServiceOrdersCollection() { }
        /// <summary>
        /// Copies the references from the given list, so the order objects themselves are shared
        /// with it.
        /// </summary>
        public ServiceOrdersCollection(List<ServiceOrder> soList) 
        {
            this.AddRange(soList);
        }

        public virtual void LoadCollectionFromTable(DataSet serviceOrders)
        {
            if (serviceOrders == null)
            {
                throw new ArgumentNullException("serviceOrders", "DataSet cannot be null");
            }

            // Maps a category id to the zero-based position of the latest order seen in that
            // category.
            Dictionary<int, int> categoryCounts = new Dictionary<int, int>();

            foreach (DataRow serviceOrderRow in serviceOrders.Tables["ServiceOrders"].Rows)
            {
                ServiceOrder so = new ServiceOrder(serviceOrderRow);

                ServiceOrderDetailsCollection sodCollection = new ServiceOrderDetailsCollection();
                // The view keeps only the current detail rows of this order, filtered on the
                // integer id and sorted by SeqNo ascending.
                sodCollection.LoadCollectionFromTable(new DataView(serviceOrders.Tables["ServiceOrderDetails"], "ServiceOrderId = " + so.Id, "SeqNo ASC", DataViewRowState.CurrentRows), so.EditAllowed, serviceOrders.Tables["ResourceGroups"], serviceOrders.Tables["ResourceItems"]);

                // ToList copies the details into a plain list. The PackageResources links set
                // during loading stay on the detail objects.
                so.ServiceOrderDetails = sodCollection.ToList<ServiceOrderDetail>();

                // The first order in a category is stored as 0, and each later one adds 1. Three
                // orders in category 5 therefore get InstanceCount 0, 1 and 2.
                if (categoryCounts.ContainsKey(so.CategoryId))
                {
                    categoryCounts[so.CategoryId] = categoryCounts[so.CategoryId] + 1;
                }
                else
                {
                    categoryCounts.Add(so.CategoryId, 0);
                }

                so.InstanceCount = categoryCounts[so.CategoryId];

                this.Add(so);
            }
        }
        
        /// <summary>
        /// Returns the first order with this category, or null if there is none.
        /// </summary>
        public ServiceOrder ContainsCategory(int categoryId)
        {
            foreach (ServiceOrder serviceOrder in this)
            {
                if (serviceOrder.CategoryId == categoryId)
                {
                    return serviceOrder;
                }
            }
            return null;
        }

        /// <summary>
        /// The so "id" attribute is the order's position in soList, not its database Id.
        /// </summary>
        public string ToXml(List<ServiceOrder> soList)
        {
            int i = 0;
            System.Text.StringBuilder xmlStr = new StringBuilder();
            System.Xml.XmlTextWriter writer = XmlHelper.GetWriter(xmlStr, "sos");
            foreach (ServiceOrder so in soList)
            {
                writer.WriteStartElement("so");
                writer.WriteAttributeString("id", i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("categoryId", so.CategoryId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("serviceTypeId", so.ServiceTypeId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("estimatedCount", so.EstimatedCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("isVC", so.IsVideoConference ? "1" : "0");
                DateTime start = so.TimeStart;
                DateTime end = so.TimeEnd;
                // Only the start is checked. An unset start replaces both times with the
                // 1900-01-01 placeholder, even if the end was set.
                if (start == DateTime.MinValue)
                {
                    start = new DateTime(1900, 01, 01);
                    end = new DateTime(1900, 01, 01);

                }
                // The "u" format gives "yyyy-MM-dd HH:mm:ssZ" without converting to UTC. Removing
                // the last character drops the Z, leaving "yyyy-MM-dd HH:mm:ss".
                writer.WriteAttributeString("timeStart", start.ToString("u", System.Globalization.CultureInfo.InvariantCulture).Substring(0, start.ToString("u", System.Globalization.CultureInfo.InvariantCulture).Length - 1));
                writer.WriteAttributeString("timeEnd", end.ToString("u", System.Globalization.CultureInfo.InvariantCulture).Substring(0, end.ToString("u", System.Globalization.CultureInfo.InvariantCulture).Length - 1));

                // The UDF fragment is written without a header so that it can sit inside the so
                // element.
                writer.WriteRaw(so.UdfsToXml(false));

                // ATT orders leave out their detail lines here, because those carry attendee data
                // that AttendeesToXml writes.
                if (so.CategoryTypeCode != CategoryTypeCodes.ATT)
                {
                    writer.WriteRaw(ServiceOrderDetailListToXml(so.ServiceOrderDetails));
                }

                writer.WriteEndElement(); //SO element
                i++;
            }
            XmlHelper.CleanUpWriter(writer);

            return xmlStr.ToString();
        }

        public string ToXml()
        {
            return this.ToXml(this);
        }

        public string AttendeesToXml()
        {
            return this.AttendeesToXml(this);
        }
        
        /// <summary>
        /// Each ATT order gets its own writer and its own "sods" root, all appended to one builder.
        /// With two ATT orders, the result is two root elements placed one after the other.
        /// </summary>
        public string AttendeesToXml(List<ServiceOrder> soList)
        {
            int i = 0;
            System.Text.StringBuilder xmlStr = new StringBuilder();
            foreach (ServiceOrder so in soList)
            {
                if (so.CategoryTypeCode == CategoryTypeCodes.ATT)
                {
                    System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(new System.IO.StringWriter(xmlStr, System.Globalization.CultureInfo.InvariantCulture));
                    writer.WriteStartElement("sods");
                    // Sequence numbers restart at 100 for each ATT order.
                    int seqNo = 100;
                    foreach (ServiceOrderDetail sod in so.ServiceOrderDetails)
                    {
                        writer.WriteStartElement("sod");
                        writer.WriteAttributeString("id", i.ToString(System.Globalization.CultureInfo.InvariantCulture)); //Need a unique identifier for sods
                        writer.WriteAttributeString("categoryID", so.CategoryId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("seqNo", seqNo.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("attendeeName", sod.AttendeeName);
                        writer.WriteAttributeString("emailAddress", sod.EmailAddress);
                        writer.WriteAttributeString("companyName", sod.CompanyName);
                        writer.WriteAttributeString("phone", sod.Phone);
                        writer.WriteAttributeString("notes", sod.Notes);
                        writer.WriteAttributeString("externalAttendee", sod.ExternalAttendee.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("checkedIn", sod.CheckedIn.ToString());
                        writer.WriteEndElement();
                        seqNo = seqNo + 100;
                        i++;
                    }
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                }
                // The counter advances once per detail and again once per order, including non-ATT
                // orders, so sod ids stay unique across the whole result. For example, an ATT
                // order with two details, then a non-ATT order, then an ATT order with one detail
                // gives ids 0, 1 and 4.
                i++; //Need a unique identifier for sods
            }
            
            return xmlStr.ToString();
        }

        /// <summary>
        /// Numbering restarts for each call. Inside the "sos" document, each order's sod ids begin
        /// again at 0, and every ri sodId refers to a sod within the same order.
        /// </summary>
        public string ServiceOrderDetailListToXml(List<ServiceOrderDetail> sodList)
        {
            int i = 0;
            System.Text.StringBuilder xmlStr = new StringBuilder();
            System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(new System.IO.StringWriter(xmlStr, System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteStartElement("sods");
            int seqNo = 100;
            foreach (ServiceOrderDetail sod in sodList)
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

        /// <summary>
        /// Changes this collection in place, keeping only orders whose IsVideoConference is true.
        /// </summary>
        public void ClearNonVideoConference()
        {
            this.RemoveAll(item => item.IsVideoConference == false);
        }
    }
}
