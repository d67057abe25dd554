/*
 * Renders a rounded box as an HTML table whose corner and edge images come from embedded web
 * resources, with an optional title, icon and client-side expand/collapse toggle around the child
 * content. Inner markup is captured in AddParsedSubObject, moved into Controls during OnInit, and
 * also scanned by CalculatePanelWidth for pixel widths. Render calls CalculatePanelWidth first
 * because that call sets _maxWidth, which later rows read. It then writes the table head, the
 * children inside a content div, and the table tail. ExpandCollapseScript builds the inline
 * onclick code that finds the icon and content div by ids derived from one per-instance GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace CytaNex.WebControls
{
	#region Helper Objects
	/// <summary>
	/// Chooses whether the content div starts visible (Expand) or hidden with display:none
	/// (Collapse), and which toggle icon is drawn first.
	/// </summary>
	public enum PanelState
	{
		Expand = 0,
		Collapse = 1
	}
	#endregion

	/// <summary>
	/// ParseChildren(false) makes the page parser hand inner markup to AddParsedSubObject as
	/// controls and literals instead of mapping it to properties.
	/// </summary>
	[
		PersistChildren(true),
		ParseChildren(false),
		Description("Draws a rounded, configurable panel with grouping text."),
		DefaultProperty("Text"),
		ToolboxBitmap(typeof(PDTPanel), "WebControls.PDTPanel.bmp"),
		ToolboxData("<{0}:PDTPanel runat=server></{0}:PDTPanel>")
	]
	public class PDTPanel : Control
	{
		#region Declare Variables
		/// <summary>
		/// The "P" format wraps the GUID in parentheses; each instance gets a new value, so element
		/// ids differ on every request.
		/// </summary>
		private string _controlGUID = Guid.NewGuid().ToString("P");
		/// <summary>
		/// Holds the parsed inner objects in parse order; CreateChildControls adds them to Controls
		/// and CalculatePanelWidth reads their widths.
		/// </summary>
		private ArrayList _items = new ArrayList();
		/// <summary>
		/// -1 means no child width has been found yet; CalculatePanelWidth raises it to the widest
		/// child and then adds 10.
		/// </summary>
		private int _maxWidth = -1;
		private string _defaultContainer = null;
		private string _contentRegionid = string.Empty;
		private string _groupingTitle = "";
		private string _groupingIconUrl = "";
		private bool _shadow = false;
		private string _width = "";
		private string _adjustedWidth = "";
		private bool _allowExpandCollapse = false;
		private PanelState _initialState = PanelState.Expand;
		private string _expandIconUrl = "";
		private string _collapseIconUrl = "";
		private string _expandTooltip = "Click to expand";
		private string _collapseTooltip = "Click to collapse";
		private string _backgroundUrl = "";
		#endregion

		#region Property Definitions
		private string ContentRegionID
		{
			get
			{
				// Built lazily from the instance GUID, so the rendered div id and the toggle
				// script always refer to the same element.
				if (_contentRegionid == string.Empty) _contentRegionid = "contentRegion_" + _controlGUID;
				return _contentRegionid;
			}
		}

		public string GroupingTitle
		{
			get { return _groupingTitle; }
			set { _groupingTitle = value; }
		}

		[UrlProperty]
		public string GroupingIconUrl
		{
			get { return _groupingIconUrl; }
			set { _groupingIconUrl = value; }
		}

		public bool Shadow
		{
			get { return _shadow; }
			set { _shadow = value; }
		}

		public string Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public string AdjustedWidth
		{
			get { return _adjustedWidth; }
			set { _adjustedWidth = value; }
		}

		public bool AllowExpandCollapse
		{
			get { return _allowExpandCollapse; }
			set { _allowExpandCollapse = value; }
		}

		public PanelState InitialState
		{
			get { return _initialState; }
			set { _initialState = value; }
		}

		[UrlProperty]
		public string ExpandIconUrl
		{
			get { return _expandIconUrl; }
			set { _expandIconUrl = value; }
		}

		[UrlProperty]
		public string CollapseIconUrl
		{
			get { return _collapseIconUrl; }
			set { _collapseIconUrl = value; }
		}

		public string ExpandTooltip
		{
			get { return _expandTooltip; }
			set { _expandTooltip = value; }
		}

		public string CollapseTooltip
		{
			get { return _collapseTooltip; }
			set { _collapseTooltip = value; }
		}

		[UrlProperty]
		public string BackgroundUrl
		{
			get { return _backgroundUrl; }
			set { _backgroundUrl = value; }
		}

		public string DefaultContainer
		{
			get { return _defaultContainer; }
			set { _defaultContainer = value; }
		}
		#endregion

		#region Accessors
		/// <summary>
		/// Gets or sets text.
		/// </summary>
		[
			Category("Rounded Panel"),
			Description("The inner text of the rounded panel."),
			Localizable(true),
			Bindable(true),
			DefaultValue("RoundedPanel")
		]
		public string Text
		{
			get
			{
				// A missing ViewState entry yields an empty string instead of null.
				string s = (string)ViewState["Text"];
				return ((s == null) ? string.Empty : s);
			}
			set
			{
				ViewState["Text"] = value;
			}
		}
		#endregion

		#region Event Handlers
		[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
		protected override void AddParsedSubObject(object obj)
		{
			// Parsed objects are only stored here; they reach the control tree later in
			// CreateChildControls.
			_items.Add(obj);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Forces child creation during Init, so the parsed children join the tree before later
			// page stages run.
			EnsureChildControls();
		}

		protected override void CreateChildControls()
		{
			IEnumerator items = _items.GetEnumerator();
			while (items.MoveNext())
			{
				// The cast assumes each parsed object is a Control; literal text arrives as
				// LiteralControl, so it passes.
				Control control = (Control)items.Current;
				Controls.Add(control);
			}
		}

		/// <summary>
		/// Render this control to the output parameter specified.
		/// </summary>
		/// <param name="output"> The HTML writer to write out to </param>
		[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
		protected override void Render(HtmlTextWriter output)
		{
			StringBuilder strBuider = new StringBuilder();

			#region BEGIN: HTML FORMAT FOR THE ROUNDED PANEL
			// CalculatePanelWidth also updates _maxWidth and normalizes Width, so it must run
			// before the later rows that use _maxWidth.
			strBuider.AppendLine("<table style='WIDTH:" + CalculatePanelWidth() + "; BORDER-RIGHT: medium none; BORDER-TOP: medium none; BORDER-LEFT: medium none; BORDER-BOTTOM: medium none; BORDER-COLLAPSE: collapse' cellSpacing=0 cellPadding=0>");
			strBuider.AppendLine("  <tbody>");

			strBuider.AppendLine("      <tr style='height:8px'>");
			strBuider.AppendLine("          <td></td>");

			string path;
			int intWidth;
			string strWidth, icresource, ictooltip;

			// Non-breaking spaces keep a multi-word title on one line, together with the cell's
			// nowrap.
			string groupingTitle = GroupingTitle.Replace(" ", "&nbsp;");

			if (_groupingIconUrl != "")
				groupingTitle = string.Format("{0}&nbsp;<img src='{1}' />",
												groupingTitle,
												_groupingIconUrl);
			// A title of only spaces with no icon emits no title cell; the colspan arithmetic
			// below uses the same Trim test, so the column counts stay in step.
			if (GroupingTitle.Trim() != "" || _groupingIconUrl != "")
				strBuider.AppendLine("          <td rowspan='2' colspan='1' style='vertical-align:middle;width:auto' nowrap>" +
					groupingTitle + "</td>");

			// When AdjustedWidth is set, the spacer cell width ends up as _maxWidth in pixels;
			// otherwise the spacer stretches to 100%.
			if (AdjustedWidth != "")
			{
				strWidth = AdjustedWidth;
				if (!strWidth.Contains("%") && !strWidth.Contains("px")) strWidth = strWidth + "px";
				strWidth = _maxWidth.ToString() + "px";
				strBuider.AppendLine("          <td style='width:" + strWidth + "'></td>");
			}
			else
				strBuider.AppendLine("          <td style='width:100%'></td>");


			if (AllowExpandCollapse)
			{
				strBuider.AppendLine("          <td rowspan='2'>");
				// An expanded panel shows the collapse icon and tooltip, and a collapsed one shows
				// the expand icon; a blank custom URL falls back to the embedded gif.
				if (_initialState == PanelState.Expand)
				{
					icresource = (CollapseIconUrl == "") ?
						Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images.icon_collapse.gif") :
						CollapseIconUrl;
					ictooltip = _collapseTooltip;
				}
				else
				{
					icresource = (ExpandIconUrl == "") ?
						Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images.icon_expand.gif") :
						ExpandIconUrl;
					ictooltip = _expandTooltip;
				}
				// The onclick value is wrapped in double quotes, so the generated script uses only
				// single quotes inside.
				strBuider.AppendLine("             <div style='float:right;'><img id='imgExpandCollapse_" + _controlGUID + "'  alt='" + ictooltip +
					"' src='" + icresource + "' border=0 onclick=\"" + ExpandCollapseScript() + "\" /></div>");
				strBuider.AppendLine("          </td><td></td>");
			}
			else
				strBuider.AppendLine("          <td style='width:auto'></td>");

			strBuider.AppendLine("      </tr>");

			strBuider.AppendLine("      <tr>");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: justify'>");
			// Setting Shadow inserts ".WithShadow" into the resource name, switching every edge
			// image to the shadowed set.
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailLeftTop.gif");
			strBuider.AppendLine("              <IMG alt='' src='" + path + "' border=0></td>");

			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailTop.gif");

			// && binds tighter than ||, so this matches any Safari request, or IE only at version
			// "8.0"; those get an explicit pixel width on the top edge cell.
			if ((Page.Request.Browser.Browser.ToLower() == "applemac-safari") || (Page.Request.Browser.Browser.ToLower() == "ie") && (Page.Request.Browser.Version == "8.0"))
			{
				strBuider.AppendLine("          <td style='WIDTH:" + _maxWidth + "px; BACKGROUND: url(" + path +
				") repeat-x left top; PADDING-LEFT: 2px; PADDING-TOP: 12px; TEXT-ALIGN: center; VERTICAL-ALIGN: middle'></td>");
			}
			else
			{
				strBuider.AppendLine("          <td style='BACKGROUND: url(" + path + ") repeat-x left top; PADDING-LEFT: 2px; PADDING-TOP: 12px; TEXT-ALIGN: center; VERTICAL-ALIGN: middle'></td>");
			}
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailRightTop.gif");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: left'>");
			strBuider.AppendLine("               <IMG alt='' src='" + path + "' border=0></td>");
			strBuider.AppendLine("      </tr>");

			strBuider.AppendLine("      <tr>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailLeft.gif");
			strBuider.AppendLine("          <td style='BACKGROUND: url(" + path + ") repeat-y left top; VERTICAL-ALIGN: top; WIDTH: 24px; HEIGHT: 20px; TEXT-ALIGN: justify'></td>");

			// The middle column spans the columns between the two corner columns: 2 by default, 3
			// with the toggle, and one fewer without a title or icon; for example a toggle with no
			// title gives 2.
			intWidth = 2;
			if (AllowExpandCollapse) intWidth += 1;
			if (GroupingTitle.Trim() == "" && _groupingIconUrl == "") intWidth -= 1;

			strBuider.AppendLine("          <td colspan='" + intWidth + "'>");
			// The head is flushed before the children render, since RenderChildren writes straight
			// to output.
			output.Write(strBuider.ToString());

			#region Content
			if (HasControls())
			{
				// A 1px-high spacer holds the content column at the widest child width; with no
				// width found, _maxWidth is -1 + 10 = 9, so it is 9px.
				output.Write("<div style='width:" + _maxWidth + "px;height:1px;'></div>");
				output.Write("<div id='{0}' style='", ContentRegionID);
				// InitialState Collapse hides the content even when AllowExpandCollapse is false,
				// since this check does not read that flag.
				if (_initialState == PanelState.Collapse)
					output.Write("display:none");
				else
					output.Write("display:block");
				if (BackgroundUrl != "") output.Write(";background-image:url({0})", BackgroundUrl);
				output.Write("'>");
				RenderChildren(output);
				output.Write("</div>");
			}
			#endregion

			// A fresh builder collects the tail, so the head written earlier is not written a
			// second time.
			strBuider = new StringBuilder();
			strBuider.AppendLine("          </td>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailRight.gif");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; BACKGROUND: url(" + path + ") left top; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: left'></td>");
			strBuider.AppendLine("      </tr>");

			strBuider.AppendLine("      <tr>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailLeft.gif");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; BACKGROUND: url(" + path + ") repeat-y left top; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: justify'></td>");

			intWidth = 2;
			if (AllowExpandCollapse) intWidth += 1;
			if (GroupingTitle.Trim() == "" && _groupingIconUrl == "") intWidth -= 1;

			strBuider.AppendLine("          <td style='VERTICAL-ALIGN: top; TEXT-ALIGN: left' colspan='" + intWidth + "'></td>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailRight.gif");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; BACKGROUND: url(" + path + ") left top; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: left'></td>");
			strBuider.AppendLine("      </tr>");

			strBuider.AppendLine("      <tr>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailLeftBottom.gif");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: justify'><IMG alt='' src='" + path + "' border=0>");
			strBuider.AppendLine("           </td>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailBottom.gif");

			intWidth = 2;
			if (AllowExpandCollapse) intWidth += 1;
			if (GroupingTitle.Trim() == "" && _groupingIconUrl == "") intWidth -= 1;

			strBuider.AppendLine("          <td  colspan='" + intWidth +
				"' style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; BACKGROUND: url(" + path + ") repeat-x left top; VERTICAL-ALIGN: middle; BORDER-LEFT: medium none; BORDER-BOTTOM: medium none; HEIGHT: 24px; TEXT-ALIGN: center'></td>");
			path = Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images" + (Shadow ? ".WithShadow" : "") + ".DetailRightBottom.gif");
			strBuider.AppendLine("          <td style='BORDER-RIGHT: medium none; BORDER-TOP: medium none; VERTICAL-ALIGN: top; BORDER-LEFT: medium none; WIDTH: 24px; BORDER-BOTTOM: medium none; TEXT-ALIGN: left'><IMG alt='' src='" + path + "' border=0></td>");

			strBuider.AppendLine("      </tr>");
			strBuider.AppendLine("  </tbody>");

			strBuider.AppendLine("</table>");

			#endregion

			output.Write(strBuider.ToString());
		}
		#endregion

		#region Utils
		/// <summary>
		/// Finds the widest child: a WebControl's style width with "px" stripped, or else its Width
		/// unit value, and "width:" entries inside literal markup. Any value that fails to parse is
		/// skipped, so percentages add nothing.
		/// </summary>
		private string CalculatePanelWidth()
		{
			string result;
			foreach (object item in _items)
			{
				if (item is WebControl)
				{
					WebControl control = (WebControl)item;
					if (control.Style["width"] != null)
					{
						if (Int32.TryParse(control.Style["width"].Replace("px", ""), out int cWidth) && cWidth > _maxWidth) _maxWidth = cWidth;
					}
					else
					{
						if (control.Width.ToString() != "")
						{
							// Unit.Value is a double; a fractional value such as 200.5 fails int
							// parsing, leaving cWidth 0.
							int.TryParse(control.Width.Value.ToString(), out int cWidth);
							if (cWidth > _maxWidth) _maxWidth = cWidth;
						}
					}
				}

				if (item is LiteralControl)
				{
					LiteralControl control = (LiteralControl)item;
					ArrayList widths = ExtractWidthTags(control.Text);
					foreach (int width in widths)
					{
						if (width > _maxWidth) _maxWidth = width;
					}
				}
			}
			Width = Width.Replace("px", "").Replace(" ", "");
			// The 10px margin is added even when nothing was found, which is why the auto test
			// below compares against 9.
			_maxWidth = _maxWidth + 10;

			// For "auto" with a widest child of 300 the result is 310px; with no widths found
			// _maxWidth is 9 and the panel takes 100%.
			if (Width == "auto")
			{
				if (_maxWidth > -1 + 10)
					result = _maxWidth + "px";
				else
					result = "100%";
			}
			else
			{
				// A fixed Width such as "400 px" was normalized to "400" and gives "400px"; "50%",
				// an empty string or non-numeric text parses to 0 and gives "100%".
				int.TryParse(Width, out int panelWidth);

				if (panelWidth > 0)
				{
					result = panelWidth + "px";
				}
				else
					result = "100%";
			}
			return result;
		}

		/// <summary>
		/// Removes all spaces, then repeatedly finds "width:" and reads its value up to the next
		/// ';', else a single quote, else a double quote, else the rest of the string. Example:
		/// "&lt;div style='width: 300px; height:20px'&gt;" yields [300], and scanning resumes at
		/// "height:20px'&gt;".
		/// </summary>
		private ArrayList ExtractWidthTags(string s)
		{
			s = s.Replace(" ", "");
			ArrayList widths = new ArrayList();
			while (s.Length > 0)
			{
				// Any text containing "width:" matches, including a longer property name ending in
				// "width:".
				int pos1 = s.IndexOf("width:");
				if (pos1 > -1)
				{
					string temp;
					string st = s.Substring(pos1 + 6, s.Length - pos1 - 6);
					int pos2 = st.IndexOf(";");
					if (pos2 > -1)
					{
						temp = st.Substring(0, pos2);
					}
					else
					{
						pos2 = st.IndexOf("'");
						if (pos2 > -1)
						{
							temp = st.Substring(0, pos2);
						}
						else
						{
							pos2 = st.IndexOf("\"");
							if (pos2 > -1)
							{
								temp = st.Substring(0, pos2);
							}
							else
							{
								temp = st;
							}
						}
					}
					temp = temp.Replace("px", "");
					// Only whole non-negative pixel numbers are kept; "50%" or "auto" fail
					// TryParse and are dropped.
					if (int.TryParse(temp, out int result) && result > -1) widths.Add(result);
					// Scanning continues just after the delimiter; with no delimiter the value ran
					// to the end, so the loop stops.
					if (pos2 > -1)
						s = st.Substring(pos2 + 1, st.Length - pos2 - 1);
					else
						s = "";
				}
				else
					s = "";
			}
			return widths;
		}

		/// <summary>
		/// Builds inline script that tests whether the icon's current src contains the expand icon
		/// URL. If it does, the content div is shown and the icon switches to collapse; otherwise
		/// the div is hidden and the icon switches to expand.
		/// </summary>
		private string ExpandCollapseScript()
		{
			StringBuilder strBuider = new StringBuilder();

			string img_Collapse, img_Expand;

			img_Expand = (ExpandIconUrl == "") ?
						Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images.icon_expand.gif") :
						ExpandIconUrl;
			img_Collapse = (CollapseIconUrl == "") ?
					Page.ClientScript.GetWebResourceUrl(this.GetType(), "CytaNex.WebControls.Images.icon_collapse.gif") :
					CollapseIconUrl;

			// The icon id and content id both come from _controlGUID, matching the ids written in
			// Render.
			strBuider.AppendLine("if(document.getElementById('imgExpandCollapse_" +
				_controlGUID + "').src.indexOf('" + img_Expand + "') > 0) ");
			strBuider.AppendLine("{");
			strBuider.AppendLine("   document.getElementById('" + ContentRegionID + "').style.display = 'block';");
			strBuider.AppendLine("   document.getElementById('imgExpandCollapse_" + _controlGUID
				+ "').alt = '" + _collapseTooltip + "';");
			strBuider.AppendLine("   document.getElementById('imgExpandCollapse_" + _controlGUID
				+ "').src = '" + img_Collapse + "';");
			strBuider.AppendLine("}");
			strBuider.AppendLine("else");
			strBuider.AppendLine("{");
			strBuider.AppendLine("   document.getElementById('" + ContentRegionID + "').style.display = 'none';");
			strBuider.AppendLine("   document.getElementById('imgExpandCollapse_" + _controlGUID
				+ "').alt = '" + _expandTooltip + "';");
			strBuider.AppendLine("   document.getElementById('imgExpandCollapse_" + _controlGUID
				+ "').src = '" + img_Expand + "';");
			strBuider.AppendLine("}");

			return strBuider.ToString();
		}
		#endregion
	}
}
