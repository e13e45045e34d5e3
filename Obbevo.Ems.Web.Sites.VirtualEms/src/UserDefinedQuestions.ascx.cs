/*
 * User control that builds one input per user-defined field: a drop-down for lists, a text box for
 * text and numbers, and a date picker for dates. SetDataSource keeps the collection in ViewState
 * and builds the inputs at once; on a postback, BindUdfs restores the collection from ViewState
 * when none was set during that request. Answers and CategoryId have to be set before binding,
 * because they prefill values and tag boxes while the controls are created. UdfXml later reads
 * each input back onto its field and returns the collection as XML. A list passed to SetList
 * receives one descriptor string per input for client script.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Web.UI.WebControls;
using Obbevo.Core;
using Obbevo.Ems.UserDefinedFields;
using Obbevo.Web.Controls;
using Obbevo.Ems.Web.Sites.VirtualEms.Controls;

public partial class Controls_UserDefinedQuestions : System.Web.UI.UserControl
{
	private UserDefinedFieldsCollection _udfs = null;
	private int _categoryId = 0;
	/// <summary>
	/// Each added entry reads "category|udfId|client id|Required", for example "3|12|&lt;client
	/// id&gt;|True"; no entries are added when the list is null.
	/// </summary>
	private List<string> _jsUdqs = null;
	private DataTable _answers;

	public void SetDataSource(UserDefinedFieldsCollection source)
	{
		// Kept in ViewState so a postback can rebuild the inputs through BindUdfs without another
		// SetDataSource call.
		this.ViewState[viewStateId] = source;
		this._udfs = source;
		BindUdfs();
	}

	private string viewStateId
	{
		// Prefixed with UniqueID so two instances of the control on one page keep separate
		// entries.
		get { return this.UniqueID + "udfs"; }
	}

	public int CategoryId
	{
		get { return _categoryId; }
		set { _categoryId = value; }
	}

	public void SetList(List<string> js)
	{
		_jsUdqs = js;
	}

	public DataTable Answers
	{
		get
		{
			return _answers;
		}
		set
		{
			_answers = value;
		}
	}
	public void BindUdfs()
	{
		// Restores from ViewState only on a postback and only when nothing was set during this
		// request.
		if (this.Page.IsPostBack && this.ViewState[viewStateId] != null && this._udfs == null)
		{
			this._udfs = (UserDefinedFieldsCollection)this.ViewState[viewStateId];
		}
		if (this._udfs != null && this._udfs.Count > 0)
		{
			// Sort array
			Collection<PropertySorter> sortColumns = new Collection<PropertySorter>();
			// The sort is by Sequence and then by Prompt, both ascending: with Sequence 1 for both
			// "Zone" and "Area", "Area" comes first.
			sortColumns.Add(new PropertySorter("Sequence", System.ComponentModel.ListSortDirection.Ascending));
			sortColumns.Add(new PropertySorter("Prompt", System.ComponentModel.ListSortDirection.Ascending));
			this._udfs.Sort(new GenericComparer<UserDefinedField>(sortColumns));

			// Each box is named for its question, so the boxes of a page have ids of their own.
			foreach (UserDefinedField udf in this._udfs)
			{
				DataView dv = null;
				if (_answers != null)
				{
					// The view holds the answer rows for this field only; for field 12 the filter
					// is "UDFTypeId = 12", and only the first row is used.
					dv = new DataView(_answers, "UDFTypeId = " + udf.Id.ToString(), "", DataViewRowState.CurrentRows);
				}
				switch (udf.FieldType)
				{
					case UserDefinedFieldType.List:
						UdfDropDownBox listBox = new UdfDropDownBox();
						listBox.ID = "udf" + udf.Id.ToString();
						listBox.CssClass = "row inputMargin";
						listBox.UdfId = udf.Id;
						listBox.IsRequired = udf.Required;
						listBox.Prompt = udf.Prompt;
						listBox.DataSource = udf.Items;
						listBox.DataBind();
						// When Answers is set but holds no row for the field, nothing is
						// preselected; defaults apply only when Answers is null.
						if (dv != null)
						{
							if (dv.Count > 0)
							{
								listBox.SelectedValue = dv[0]["FieldValue"].ToString();
							}
						}
						else
						{
							if (udf.Required == false)
							{
								listBox.SelectedValue = udf.DefaultAnswer;
							}
							else
							{
								// A required list with no answers starts on "0".
								listBox.SelectedValue = "0";
							}
						}
						// The categoryId attribute is added only for a positive CategoryId, and
						// the same holds for the other box types.
						if (CategoryId > 0)
						{
							listBox.DropDown.Attributes.Add("categoryId", CategoryId.ToString());
						}
						listBox.Page = this.Page;
						QuestionsHolder.Controls.Add(listBox);
						if (_jsUdqs != null)
						{
							_jsUdqs.Add(CategoryId.ToString() + "|" + udf.Id.ToString() + "|" + listBox.BoxClientId + "|" + udf.Required.ToString());
						}
						break;
					case UserDefinedFieldType.Text:
					case UserDefinedFieldType.Numeric:
						UdfTextBox textBox = new UdfTextBox();
						textBox.ID = "udf" + udf.Id.ToString();
						textBox.CssClass = "row inputMargin";
						textBox.UdfId = udf.Id;
						textBox.Prompt = udf.Prompt;
						textBox.IsRequired = udf.Required;
						if (udf.MultiLine)
						{
							// Multi-line boxes are 50 high; single-line boxes stop Enter from
							// submitting the form.
							textBox.TextMode = TextBoxMode.MultiLine;
							textBox.BoxHeight = 50;
						}
						else
						{
							textBox.SuppressSubmitOnReturn = true;
						}
						if (udf.FieldType == UserDefinedFieldType.Numeric)
						{
							// Numeric fields take at most 12 characters in a box 200 wide.
							textBox.NumericOnly = true;
							textBox.BoxWidth = 200;
							textBox.MaxLength = 12;
						}
						if (dv != null)
						{
							if (dv.Count > 0)
							{
								textBox.Text = dv[0]["FieldValue"].ToString();
							}
						}
						else
						{
							// A required text field with no stored answer starts blank.
							if (udf.Required == false)
							{
								textBox.Text = udf.DefaultAnswer;
							}
						}

						if (CategoryId > 0)
						{
							textBox.Box.Attributes.Add("categoryId", CategoryId.ToString());
						}

						textBox.Page = this.Page;
						QuestionsHolder.Controls.Add(textBox);
						if (_jsUdqs != null)
						{
							_jsUdqs.Add(CategoryId.ToString() + "|" + udf.Id.ToString() + "|" + textBox.BoxClientId + "|" + udf.Required.ToString());
						}
						break;
					case UserDefinedFieldType.Date:
						UdfDateBox dateBox = new UdfDateBox();
						dateBox.ID = "udf" + udf.Id.ToString();
						dateBox.CssClass = "row inputMargin";
						dateBox.UdfId = udf.Id;
						dateBox.Prompt = udf.Prompt;
						dateBox.IsRequired = udf.Required;
						dateBox.Page = this.Page;
						// The datepicker class and the data-jOpt attribute carry the control's
						// jQuery options to client script.
						dateBox.Box.CssClass = "datepicker";

						dateBox.Box.Attributes.Add("data-jOpt", dateBox.jQueryOptions);

						if (CategoryId > 0)
						{
							dateBox.Box.Attributes.Add("categoryId", CategoryId.ToString());
						}
						QuestionsHolder.Controls.Add(dateBox);
						if (_jsUdqs != null)
						{
							_jsUdqs.Add(CategoryId.ToString() + "|" + udf.Id.ToString() + "|" + dateBox.BoxClientId + "|" + udf.Required.ToString());
						}
						if (dv != null)
						{
							if (dv.Count > 0)
							{
								DateTime fieldValue;
								// A stored value that does not parse as a date leaves SelectedDate
								// unset.
								if (DateTime.TryParse(dv[0]["FieldValue"].ToString(), out fieldValue))
								{
									dateBox.SelectedDate = fieldValue;
								}
							}
						}
						else
						{
							if (udf.Required == false)
							{
								DateTime defaultAnswer;
								if (DateTime.TryParse(udf.DefaultAnswer, out defaultAnswer))
								{
									dateBox.SelectedDate = defaultAnswer;
								}
							}
						}

						break;
				}
			}
			// The control is shown only when at least one field was supplied.
			this.Visible = true;
		}
		else
		{
			this.Visible = false;
		}
	}

	public string UdfXml
	{
		get
		{
			if (this._udfs == null)
			{
				// With no collection, the result is an empty string rather than XML.
				return string.Empty;
			}
			foreach (System.Web.UI.Control ctl in QuestionsHolder.Controls)
			{
				int udfId = -1;
				string udfAnswer = null;
				// Inputs are matched by their runtime type name; any other control keeps udfId at
				// -1 and is skipped.
				if (ctl.GetType().Name == "UdfTextBox")
				{
					UdfTextBox udfTextBox = (UdfTextBox)ctl;
					udfId = udfTextBox.UdfId;
					udfAnswer = udfTextBox.Text;
				}
				else if (ctl.GetType().Name == "UdfDateBox")
				{
					UdfDateBox udfDateBox = (UdfDateBox)ctl;
					udfId = udfDateBox.UdfId;
					// Date answers are written in the current culture's short date format.
					udfAnswer = udfDateBox.SelectedDate.ToShortDateString();
				}
				else if (ctl.GetType().Name == "UdfDropDownBox")
				{
					UdfDropDownBox udfListBox = (UdfDropDownBox)ctl;
					udfId = udfListBox.UdfId;
					udfAnswer = udfListBox.SelectedValue;
				}
				if (udfId != -1)
				{
					// An id with no matching field in the collection is ignored.
					UserDefinedField udf = this._udfs.GetById(udfId);
					if (udf != null)
					{
						udf.Answer = udfAnswer;
					}
				}
			}

			// The whole collection is serialized, including fields that had no matching input.
			return this._udfs.ToXml();
		}
	}

	protected void Page_Load(object sender, EventArgs e)
	{
	}
}
