/*
 * Lays out the rows of a DataTable as a table NumberOfItemsPerRow cells wide when DataBind is
 * called. Rows flagged IsImage have their BinaryData decoded into a 50×50 thumbnail shown with its
 * HTML-encoded description. Other rows become a link to AttachmentHandler.axd, with an encrypted
 * query string carrying the connection name, stored procedure, cookie name, row id and
 * FromImageTable. The last row is padded with blank cells, and a null or empty source hides the
 * whole table.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Obbevo.Web.Core;

namespace Obbevo.Web.Controls
{
	public class ThumbnailViewer : Table
	{
		#region Properties
		/// <summary>
		/// Must be above zero; zero makes the modulo checks in DataBind throw
		/// DivideByZeroException.
		/// </summary>
		private int _numberOfItemsPerRow = 4;
		public int NumberOfItemsPerRow
		{
			get{ return _numberOfItemsPerRow; }
			set{ _numberOfItemsPerRow = value; }
		}

		private DataTable _itemsDataSource;
		public DataTable ItemsDataSource
		{
			get { return _itemsDataSource; }
			set { _itemsDataSource = value; }
		}
		
		private bool _imagesClickable = true;
		public bool ImagesClickable
		{
			get	{ return _imagesClickable; }
			set	{ _imagesClickable = value; }
		}

		private bool _openInIFrame;
		public bool OpenInIFrame
		{
			get	{ return _openInIFrame; }
			set	{ _openInIFrame = value; }
		}
		#endregion

		/// <summary>
		/// Each row needs IsImage, Id and Description; image rows need BinaryData as a byte array,
		/// other rows need FromImageTable, and LongDescription is used only when the column exists.
		/// </summary>
		public override void DataBind()
		{
			base.DataBind ();
			
			int thumbNailSize = 50;
			
			// The table is hidden and no rows are added, so any rows from an earlier bind stay in
			// place.
			if(this.ItemsDataSource == null || this.ItemsDataSource.Rows.Count == 0)
			{
				this.Visible = false;
				return;
			}
			else
				this.Visible = true;

			SecureQueryString q = new SecureQueryString();

			DataRow r;
			TableRow tr = new TableRow();

			int counter=0;

			for(counter = 0;counter < ItemsDataSource.Rows.Count; counter++)
			{
				// With 4 per row the current row is closed before items 4, 8 and so on, counting
				// from zero; the final partial row is added after the loop.
				if(counter > 0 && (counter)%NumberOfItemsPerRow == 0)
				{
					Rows.Add(tr);
					tr = new TableRow();
				}

				TableCell tc = new TableCell();
				tc.HorizontalAlign = HorizontalAlign.Center;

				r = ItemsDataSource.Rows[counter];

				if(Obbevo.Core.Utilities.GetBool(r["IsImage"]))
				{

					using(MemoryStream imageStream = new MemoryStream((byte[])r["BinaryData"]))
					{

						
						System.Drawing.Image img = System.Drawing.Image.FromStream(imageStream);
						// Scales to exactly 50×50 without keeping the aspect ratio.
						System.Drawing.Image thumb = img.GetThumbnailImage(thumbNailSize,thumbNailSize,null,new IntPtr(0));

						ObbevoImage obbevoImage = new ObbevoImage();
						obbevoImage.Image = thumb;
						obbevoImage.AlternateText = r["Description"].ToString();
						if(r.Table.Columns.Contains("LongDescription"))
							obbevoImage.DescriptionUrl = r["LongDescription"].ToString();
						obbevoImage.Page = this.Page;
						obbevoImage.StoreData();

						// One query-string object is reused, so it is cleared before each item.
						q.Clear();

						q["ImageId"] = r["Id"].ToString();

						if(ImagesClickable)
						{
							if(OpenInIFrame)
								q["close"] = "1";

							tc.Controls.Add(obbevoImage);
							// Descriptions are HTML-encoded before they are written as literal
							// markup.
							tc.Controls.Add(new LiteralControl(string.Format(CultureInfo.InvariantCulture,"<br />{0}</a>",HttpContext.Current.Server.HtmlEncode(r["Description"].ToString()))));
						}
						else
						{
							tc.Controls.Add(obbevoImage);
							tc.Controls.Add(new LiteralControl(string.Format(CultureInfo.InvariantCulture,"<br />{0}",HttpContext.Current.Server.HtmlEncode(r["Description"].ToString()))));
						}

						tr.Cells.Add(tc);
						imageStream.Close();


						img.Dispose();
					}
				}
				else
				{
					q.Clear();
					q["ConnectionName"] = ConnectionName;
					q["StoredProcName"] = StoredProcedureName;
					q["authCookieName"] = AuthorizationCookieName;
					q["AttachmentId"] = r["Id"].ToString();
					q["FromImageTable"] = r["FromImageTable"].ToString();

					tc.Controls.Add(new LiteralControl(string.Format(CultureInfo.InvariantCulture,"<a href='{0}?{1}' class='thumbnailLink'>{2}</a>",
						Obbevo.Web.Core.Utilities.BuildVirtualPath("AttachmentHandler.axd"),q.EncryptedString,HttpContext.Current.Server.HtmlEncode(r["Description"].ToString()))));
					tr.Cells.Add(tc);
				}
			}

			// After the loop counter equals the row count; 6 items at 4 per row add two blank
			// cells to reach 8, and an exact multiple adds none.
			while(counter%NumberOfItemsPerRow != 0)
			{
				TableCell tc = new TableCell();
				tc.Text = "&nbsp;";
				tr.Cells.Add(tc);
				counter++;
			}

			// The last row is always added, even when the padding has just filled it.
			Rows.Add(tr);
		}

		#region Properties
		private string _authCookieName;
		public string AuthorizationCookieName
		{
			get{ return _authCookieName; }
			set{ _authCookieName = value; }
		}

		/// <summary>
		/// Starts as the configured default connection name.
		/// </summary>
		private string _connectionName = Obbevo.Core.Configuration.Defaults.ConnectionName;
		public string ConnectionName
		{
			get { return _connectionName; }
			set { _connectionName = value; }
		}

		private string _storedProcedureName;
		public string StoredProcedureName
		{
			get	{ return _storedProcedureName; }
			set	{ _storedProcedureName = value; }
		}
		#endregion
	}
}
