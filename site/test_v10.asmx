<%@ WebService Language="C#" Class="rallemex.test_v10" %>
