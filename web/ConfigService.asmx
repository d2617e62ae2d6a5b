<%@ WebService Language="C#" Class="ConfigService" %>
