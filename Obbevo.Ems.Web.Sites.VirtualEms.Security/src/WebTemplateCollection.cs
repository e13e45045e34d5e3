/*
 * Loads web template records from data rows and writes their ids out as XML. WebTemplate reads a
 * required id and two optional flags from one DataRow. WebTemplateCollection<T> makes a new T for
 * each row of a DataTable, calls Load on it and appends it. It can then test for an id or
 * serialize the ids as webTemplate elements with an id attribute under a webTemplates root. Id -1
 * marks the unauthenticated template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using Obbevo.Core;

namespace Obbevo.Ems.Web.Sites.VirtualEms.Security
{
    [Serializable]
    public class WebTemplate
    {
        private int _id;
        private bool _allowPersonalization;

        public WebTemplate()
        {
        }//constructor

        /// <summary>
        /// The Id column must exist; the two flag columns are read only when the table has them, so
        /// older tables leave both flags false. Subclasses can override this to read more columns.
        /// </summary>
        public virtual void Load(DataRow template)
        {
            _id = Utilities.GetInt(template["Id"]);

            if (template.Table.Columns.Contains("AllowPersonalization"))
            {
                _allowPersonalization = Utilities.GetBool(template["AllowPersonalization"]);
            }//if

            if (template.Table.Columns.Contains("MobileDeviceEnabled"))
            {
                this.MobileDeviceEnabled = Utilities.GetBool(template["MobileDeviceEnabled"]);
            }//if
        }

        /// <summary>
        /// Lets derived types set the id without going through a DataRow.
        /// </summary>
        protected void SetTemplateId(int templateId)
        {
            _id = templateId;
        }


        public int Id { get { return _id; } }
        
        public bool AllowPersonalization
        {
            get { return _allowPersonalization; }
            set { _allowPersonalization = value; }
        }

        public bool MobileDeviceEnabled { get; private set; }

    }//class

    [Serializable]
    public class WebTemplateCollection<T> : List<WebTemplate> where T : WebTemplate, new()
    {
        public WebTemplateCollection() { }

        /// <summary>
        /// Rows are appended to whatever the list already holds; nothing is cleared or
        /// de-duplicated, and an empty table adds nothing.
        /// </summary>
        public void LoadCollectionFromTable(DataTable templates)
        {
            if (templates == null)
            {
                throw new ArgumentNullException("templates", "Parameter cannot be null");
            }//if

            foreach (DataRow row in templates.Rows)
            {
                T template = new T();
                template.Load(row);
                this.Add(template);
            }//foreach
        }//LoadCollectionFromTable

        /// <summary>
        /// Linear scan that stops at the first match.
        /// </summary>
        public bool ContainsById(int templateId)
        {
            foreach (T template in this)
            {
                if (template.Id == templateId)
                {
                    return true;
                }//if
            }//foreach
            return false;
        }
        
        public string ToXml()
        {
            return this.ToXml(false);
        }

        /// <summary>
        /// Example: ids 3 and 5 with includeUnauthenticated true give nodes 3, 5, -1; if -1 is
        /// already present, no second -1 is written.
        /// </summary>
        public string ToXml(bool includeUnauthenticated)
        {
            bool foundUnauthenticated = false;

            StringBuilder sb = new StringBuilder();
            XmlTextWriter writer = XmlHelper.GetWriter(sb, "webTemplates");
            foreach (WebTemplate template in this)
            {
                if (template.Id == -1) foundUnauthenticated = true;
                writeNode(writer, template.Id);
            }//foreach

            //if caller wants unauthenticated template in this collection and it's not already there saying we are anonymous, add it
            if (includeUnauthenticated && !foundUnauthenticated)
                writeNode(writer, -1);

            // The writer is finished through XmlHelper before the builder is read, so the returned
            // string holds the complete document.
            XmlHelper.CleanUpWriter(writer);

            return sb.ToString();
        }//ToXml

        private void writeNode(XmlTextWriter writer, int id)
        {
            writer.WriteStartElement("webTemplate");
            // Invariant culture keeps the text the same on every server culture, for example "-1".
            writer.WriteAttributeString("id", id.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes only the templates whose id equals processTemplateId, once per matching entry;
        /// with no match the root has no webTemplate elements.
        /// </summary>
        public string ToXml(int processTemplateId)
        {
            StringBuilder sb = new StringBuilder();
            XmlTextWriter writer = XmlHelper.GetWriter(sb, "webTemplates");
            foreach (WebTemplate template in this)
            {
                if (template.Id == processTemplateId)
                {
                    this.writeNode(writer, template.Id);
                }//if
            }//foreach

            XmlHelper.CleanUpWriter(writer);

            return sb.ToString();
        }//ToXml
    }//class
}//ns
