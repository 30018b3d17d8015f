<%@ WebService Language="C#" Class="Naas.CentralSecurity" %>
