<%@ Page Language="C#" AutoEventWireup="true" Inherits="directory.CallBack" %>
<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8" />
<title>Request A Callback</title>
<script type="text/javascript">
// Keeps brochureField as the comma list of the checked brochures' links.
function BrochureCheck(box) {
    var field = document.getElementById('brochureField');
    var links = field.value == '' ? [] : field.value.split(',');
    var at = links.indexOf(box.value);
    if (box.checked && at < 0) links.push(box.value);
    if (!box.checked && at >= 0) links.splice(at, 1);
    field.value = links.join(',');
}
</script>
</head>
<body>
<form id="Form1" method="post" runat="server">
<input type="hidden" id="dirLink" runat="server" />
<input type="hidden" id="dirTypeField" runat="server" />
<input type="hidden" id="dirNameField" runat="server" />
<input type="hidden" id="brochureField" runat="server" />
<h2><%# labelTexts["requestacallback"] %></h2>
<p><asp:Label id="dirType" runat="server" /> <asp:Label id="dirName" runat="server" /></p>
<table>
<tr><td><%# labelTexts["title"] %></td><td>
    <%-- Mono's HtmlSelect empties its items on DataBind(): they are bound to a copy of themselves. --%>
    <select id="enrTitle" runat="server" DataSource='<%# new System.Collections.ArrayList(enrTitle.Items) %>' DataTextField="Text" DataValueField="Value">
        <option value=""></option>
        <option>Dr.</option>
        <option>Mr.</option>
        <option>Mrs.</option>
        <option>Miss</option>
        <option>Ms.</option>
    </select></td></tr>
<tr><td><%# labelTexts["firstname"] %></td><td><input type="text" id="enrFirst" runat="server" /></td></tr>
<tr><td><%# labelTexts["lastname"] %></td><td><input type="text" id="enrLast" runat="server" /></td></tr>
<tr><td><%# labelTexts["dateofbirth"] %></td><td><input type="text" id="enrBirthDate" name="enrBirthDate" maxlength="10" placeholder="mm/dd/yyyy" /></td></tr>
<tr><td><%# labelTexts["address"] %></td><td><input type="text" id="enrAddress" runat="server" /><br /><input type="text" id="enrAddress2" runat="server" /></td></tr>
<tr><td><%# labelTexts["city"] %></td><td><input type="text" id="enrCity" runat="server" /></td></tr>
<tr><td><%# labelTexts["state"] %></td><td><asp:DropDownList id="enrState" runat="server" /></td></tr>
<tr><td><%# labelTexts["zip"] %></td><td><input type="text" id="enrZip" runat="server" /></td></tr>
<tr><td><%# labelTexts["homephone"] %></td><td><input type="text" id="enrPhone" runat="server" /></td></tr>
<tr><td><%# labelTexts["workphone"] %></td><td><input type="text" id="enrWorkPhone" runat="server" />
    <%# labelTexts["ext"] %> <input type="text" id="enrWorkExt" runat="server" size="5" /></td></tr>
<tr><td><%# labelTexts["email"] %></td><td><input type="text" id="enrEmail" runat="server" /></td></tr>
<tr><td><%# labelTexts["howheard"] %></td><td><asp:DropDownList id="howHeard" runat="server" /></td></tr>
<tr><td colspan="2"><%# labelTexts["whencontacted"] %></td></tr>
<tr><td><%# labelTexts["date"] %></td><td><asp:DropDownList id="dateList" runat="server" /></td></tr>
<tr><td><%# labelTexts["timerange"] %></td><td><asp:DropDownList id="callTimeFrom" runat="server" />
    <%# labelTexts["to"] %> <asp:DropDownList id="callTimeTo" runat="server" /></td></tr>
<tr><td><%# labelTexts["addinfo"] %></td><td><textarea id="additionalInfo" runat="server" rows="4" cols="40"></textarea></td></tr>
<tr><td id="brochureInfo" runat="server" colspan="2" style="DISPLAY: none">
    <b><%# labelTexts["brochures"] %></b><br /><%# labelTexts["selectbrochures"] %>
    <table id="brochureTbl" runat="server"></table></td></tr>
<tr id="CallbackDisclaimerWrapper" runat="server"><td colspan="2"><asp:Literal id="CallbackDisclaimer" runat="server" /></td></tr>
<tr><td colspan="2"><input type="submit" value='<%# labelTexts["submit"] %>' /> <input type="reset" value='<%# labelTexts["reset"] %>' /></td></tr>
</table>
</form>
<script type="text/javascript">
// Posts the request to be saved, naming who it is for.
document.getElementById('Form1').onsubmit = function () {
    this.action = 'CallBack.aspx?from=save&type=' + encodeURIComponent(document.getElementById('dirTypeField').value)
        + '&name=' + encodeURIComponent(document.getElementById('dirNameField').value);
};
</script>
</body>
</html>
