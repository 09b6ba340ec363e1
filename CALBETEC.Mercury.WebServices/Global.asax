<%@ Application Inherits="CALBETEC.Mercury.WebServices.Global" %>
