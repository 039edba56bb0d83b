<%@ Page Language="C#" AutoEventWireup="true" Inherits="directory.FAQ" %>
<!DOCTYPE html>
<html>
<head><title>Frequently Asked Questions</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h1>Frequently Asked Questions</h1>
<h3>How do I find a physician?</h3>
<p>Search the physician directory by name, specialty or location, then open a physician's profile.</p>
<h3>How do I ask for a callback?</h3>
<p>Use "Request a Callback" on a physician's profile, or the general callback form, and our call centre will call you at the time you choose.</p>
<h3>Can I send a profile to someone?</h3>
<p>Yes: use "Email Profile" on the profile page and enter the address to send it to.</p>
</form>
</body>
</html>
