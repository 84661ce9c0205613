<%@ WebService Language="C#" Class="WrenchServer" %>
