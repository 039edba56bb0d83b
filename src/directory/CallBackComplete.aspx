<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Callback Requested</title></head>
<body>
<h2>Thank you</h2>
<p>Your callback request was received. Our call centre will call you at the time you chose.</p>
</body>
</html>
