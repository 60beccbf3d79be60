<%@ Application Codebehind="Global.asax.cs" Inherits="Web_Project.MvcApplication" Language="C#" %>
