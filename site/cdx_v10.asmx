<%@ WebService Language="C#" Class="rallemex.cdx_v10" %>
