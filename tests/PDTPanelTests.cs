/*
 * Renders .aspx pages that hold PDTPanel markup through the in-process Site host, then checks the
 * returned HTML, the embedded resources and postbacks. Render asserts a 200 status and returns the
 * body. Panels cuts that body into one string per panel, and Field pulls hidden form values so a
 * postback can be built. The tests cover width and title layout, the expand/collapse script, the
 * GIFs of both skins, and round-tripping input inside a panel.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace CytaNex.WebControls.Tests
{
	public class PDTPanelTests
	{
		private static string Render(string name, string markup)
		{
			string[] response = Site.Get(Site.Page(name, markup));
			Assert.Equal("200", response[0]);
			return response[2];
		}

		private static string[] Panels(string name, string markup)
		{
			// Skip(1) drops the text before the first table. The piece counts below rely on each
			// panel emitting exactly one "<table ".
			return Regex.Split(Render(name, markup), "<table ").Skip(1).ToArray();
		}

		private static string Field(string html, string name)
		{
			// The attributes must appear in exactly name, id, value order. With no match,
			// Groups[1].Value is an empty string, so a missing field is posted as empty.
			return Regex.Match(html, "name=\"" + name + "\" id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
		}

		[Fact]
		public void PanelFramesItsContentWithTitleAndComputedWidth()
		{
			string[] panels = Panels("rounded",
				"<cx:PDTPanel runat='server' GroupingTitle='My Group' GroupingIconUrl='g.gif' Width='auto' BackgroundUrl='bg.gif'>" +
				"<div style='width:200px'>inside</div><asp:TextBox ID='t' runat='server' Width='300px' /></cx:PDTPanel>" +
				"<cx:PDTPanel runat='server' Width='250px'><div style='width:900px'>bare</div></cx:PDTPanel>" +
				"<cx:PDTPanel runat='server' Width='wide'>plain</cx:PDTPanel>" +
				"<cx:PDTPanel runat='server' Width='auto'>no width</cx:PDTPanel>" +
				"<cx:PDTPanel runat='server' Width='auto'><div style='width:100%'>x</div><asp:TextBox runat='server' style='width:50%' /></cx:PDTPanel>");

			Assert.Equal(5, panels.Length);
			// With auto width, the expected 310px is set by the widest child, the 300px TextBox,
			// not by the 200px div.
			Assert.Contains("WIDTH:310px;", panels[0]);
			Assert.Contains("nowrap>My&nbsp;Group&nbsp;<img src='g.gif' /></td>", panels[0]);
			Assert.Matches("<td colspan='2'>\\s*<div style='width:310px;height:1px;'></div><div id='contentRegion_[^']+' " +
				"style='display:block;background-image:url\\(bg.gif\\)'><div style='width:200px'>inside</div><input [^>]*id=\"t\"[^>]*/></div>\\s*</td>", panels[0]);

			// An explicit pixel width stands even though the child div is 900px. With no title
			// there is no nowrap title cell, and the content spans one column.
			Assert.Contains("WIDTH:250px;", panels[1]);
			Assert.DoesNotContain("nowrap>", panels[1]);
			Assert.Contains("<td colspan='1'>", panels[1]);
			Assert.DoesNotContain("colspan='2'", panels[1]);

			// A non-pixel width, auto with no sized child, and auto whose children are sized only
			// in percent all fall back to 100%.
			Assert.Contains("WIDTH:100%;", panels[2]);
			Assert.Contains("WIDTH:100%;", panels[3]);
			Assert.Contains("WIDTH:100%;", panels[4]);
		}

		[Fact]
		public void IconSwitchesTheContentRegionBetweenExpandedAndCollapsed()
		{
			string[] panels = Panels("expand",
				"<cx:PDTPanel runat='server' AllowExpandCollapse='true' InitialState='Collapse'>one</cx:PDTPanel>" +
				"<cx:PDTPanel runat='server' AllowExpandCollapse='true' InitialState='Expand' ExpandIconUrl='plus.gif' CollapseIconUrl='minus.gif'>two</cx:PDTPanel>");

			Match collapsed = Regex.Match(panels[0], "<img id='(imgExpandCollapse_[^']+)'  alt='Click to expand' src='([^']+)' border=0 onclick=\"([^\"]+)\" />");
			string region = Regex.Match(panels[0], "<div id='([^']+)' style='display:none'>one</div>").Groups[1].Value;
			string icon = collapsed.Groups[1].Value, expandUrl = collapsed.Groups[2].Value;
			// The onclick is HTML-encoded inside the attribute, so it is decoded first. Splitting
			// on "else" must give exactly the expand branch and the collapse branch.
			string[] branches = HttpUtility.HtmlDecode(collapsed.Groups[3].Value).Split(new[] { "else" }, StringSplitOptions.None);
			Assert.Equal(2, branches.Length);
			Assert.Contains("if(document.getElementById('" + icon + "').src.indexOf('" + expandUrl + "') > 0)", branches[0]);
			Assert.Contains("document.getElementById('" + region + "').style.display = 'block';", branches[0]);
			Assert.Contains("document.getElementById('" + icon + "').alt = 'Click to collapse';", branches[0]);
			// The lookahead requires the expand branch to swap in a WebResource.axd icon rather
			// than the expand URL itself.
			Assert.Matches("document.getElementById\\('" + Regex.Escape(icon) + "'\\).src = '(?!" + Regex.Escape(expandUrl) + ")/WebResource.axd", branches[0]);
			Assert.Contains("document.getElementById('" + region + "').style.display = 'none';", branches[1]);
			Assert.Contains("document.getElementById('" + icon + "').alt = 'Click to expand';", branches[1]);
			Assert.Contains("document.getElementById('" + icon + "').src = '" + expandUrl + "';", branches[1]);

			// Starting expanded, the region is visible and the icon begins as the collapse image.
			// The custom URLs replace the embedded icons in both branches.
			Assert.Matches("<div id='[^']+' style='display:block'>two</div>", panels[1]);
			Assert.Matches("alt='Click to collapse' src='minus.gif' border=0 onclick=\"if\\(document.getElementById\\('imgExpandCollapse_[^']+'\\).src.indexOf\\('plus.gif'\\) > 0\\)", panels[1]);
			Assert.Contains(".src = 'minus.gif';", panels[1]);
			Assert.Contains(".src = 'plus.gif';", panels[1]);
		}

		[Fact]
		public void EveryImageOfBothSkinsIsServedAsGif()
		{
			string html = Render("skins",
				"<cx:PDTPanel runat='server' AllowExpandCollapse='true'>plain</cx:PDTPanel>" +
				"<cx:PDTPanel runat='server' AllowExpandCollapse='true' Shadow='true'>shadow</cx:PDTPanel>");
			// The character class stops at a quote or at the closing paren of a CSS url(...), so
			// each match is one query string. Distinct folds repeats across the two panels.
			string[] queries = Regex.Matches(html, "/WebResource\\.axd\\?([^'\")]+)").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();

			// 18 equals the eight plain frame images, the eight shadow frame images and the two
			// icons registered for the assembly.
			Assert.Equal(18, queries.Length);
			foreach (string query in queries)
			{
				string[] response = Site.Get("WebResource.axd", query);
				Assert.Equal("200", response[0]);
				Assert.Equal("image/gif", response[1]);
				// Site decodes bodies as Latin-1, one character per byte, so the binary GIF
				// signature can be compared as text.
				Assert.StartsWith("GIF89a", response[2]);
			}
		}

		[Fact]
		public void ControlsInsideThePanelPostBack()
		{
			string page = Site.Page("postback",
				"<script runat='server'>void Go(object sender, EventArgs e) { l.Text = \"clicked:\" + t.Text; }</script>" +
				"<cx:PDTPanel runat='server'><asp:TextBox ID='t' runat='server' /><asp:Button ID='b' runat='server' Text='Go' OnClick='Go' /></cx:PDTPanel>" +
				"<asp:Label ID='l' runat='server' />");
			string html = Site.Get(page)[2];
			// Posting the page's own view state and event validation with b=Go makes ASP.NET raise
			// the button's Click. The bare names t and b work because the panel leaves its
			// children's names unprefixed, as the next assert checks.
			string[] response = Site.Get(page, "", "__VIEWSTATE=" + HttpUtility.UrlEncode(Field(html, "__VIEWSTATE")) +
				"&__EVENTVALIDATION=" + HttpUtility.UrlEncode(Field(html, "__EVENTVALIDATION")) + "&t=hello&b=Go");

			Assert.Equal("200", response[0]);
			Assert.Matches("<input (?=[^>]*name=\"t\")[^>]*value=\"hello\"", response[2]);
			Assert.Contains("clicked:hello", response[2]);
		}
	}
}
