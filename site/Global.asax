<%@ Application Language="C#" Inherits="rallemex.Global" %>
