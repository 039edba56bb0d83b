<%@ Page Language="C#" AutoEventWireup="true" Inherits="directory.PhysicianProfile" %>
<!DOCTYPE html>
<html>
<head><title>Physician Profile</title></head>
<body>
<form id="Form1" method="post" runat="server">
<%# returnTbl %>
</form>
</body>
</html>
