<%@ Application Inherits="ClassEnrollment.Global" Language="C#" %>
