<%@ Application Inherits="StoreBridge.MvcApplication" Language="C#" %>
