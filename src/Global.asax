<%@ Application Inherits="LiveViewViewer.Global" Language="C#" %>
