<%@ Application Language="C#" Inherits="ESWebService.Global" %>
