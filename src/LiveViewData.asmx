<%@ WebService Language="C#" Class="LiveViewViewer.LiveViewData" %>
