<%@ Page Language="C#" AutoEventWireup="true" Inherits="ESWebService.Application" %>
<!DOCTYPE html>
<html>
<head><title>Application</title></head>
<body>
  <form id="form1" runat="server">
    <iframe id="appIframe" runat="server"></iframe>
  </form>
</body>
</html>
