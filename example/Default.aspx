<%@ Page Language="C#" %>
<%@ Register Assembly="CytaNex.WebControls" Namespace="CytaNex.WebControls" TagPrefix="cx" %>
<!DOCTYPE html>
<html>
<head><title>PDTPanel example</title></head>
<body>
	<form id="form" runat="server">
		<cx:PDTPanel ID="contact" runat="server" GroupingTitle="Contact details" Width="auto" AllowExpandCollapse="true">
			<div style='width:320px'>Tell us where we can reach you.</div>
			E-mail: <asp:TextBox ID="email" runat="server" Width="240px" />
		</cx:PDTPanel>
	</form>
</body>
</html>
