<%@ Application Inherits="MoviesWebApp.MvcApplication" Language="C#" %>
