using System.Web.UI;

#region Web Resources: the panel's frame in both skins and its expand/collapse icons, served through WebResource.axd
[assembly: WebResource("CytaNex.WebControls.Images.DetailLeftTop.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailTop.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailRightTop.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailLeft.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailRight.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailLeftBottom.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailBottom.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.DetailRightBottom.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailLeftTop.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailTop.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailRightTop.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailLeft.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailRight.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailLeftBottom.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailBottom.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.WithShadow.DetailRightBottom.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.icon_expand.gif", "image/gif")]
[assembly: WebResource("CytaNex.WebControls.Images.icon_collapse.gif", "image/gif")]
#endregion
