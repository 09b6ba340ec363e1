<%@ WebService Class="CALBETEC.Mercury.WebServices.Fax" %>
