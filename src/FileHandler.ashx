<%@ WebHandler Language="C#" Class="LiveViewViewer.FileHandler" %>
