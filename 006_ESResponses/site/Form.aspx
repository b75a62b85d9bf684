<%@ Page Language="C#" AutoEventWireup="true" Inherits="ESWebService.Form" %>
<!DOCTYPE html>
<html>
<head><title>Form</title></head>
<body>
  <form id="form1" runat="server">
    <iframe id="previewIframe" runat="server"></iframe>
  </form>
</body>
</html>
