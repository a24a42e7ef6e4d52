<%@ Application Inherits="ITSM.MvcApplication" Language="C#" %>
