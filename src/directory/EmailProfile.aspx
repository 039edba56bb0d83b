<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="PhysicianReferral.EmailProfile" %>
<!DOCTYPE html>
<html>
<head><title>Email Profile</title></head>
<body>
<form id="form1" runat="server">
<asp:Literal ID="ErrorMessage" runat="server" />
<asp:HiddenField ID="EmailHTML" runat="server" />
Email address: <asp:TextBox ID="EmailAddress" runat="server" />
<asp:Button ID="SendEmail" runat="server" Text="Send" OnClick="SendEmail_Click" />
</form>
<script type="text/javascript">
// Takes the profile from the page that opened this window.
var profile = window.opener && window.opener.document.getElementById('PrintWrapper');
if (profile && document.getElementById('EmailHTML').value == '')
    document.getElementById('EmailHTML').value = profile.innerHTML;
</script>
</body>
</html>
