<%@ WebService Class="CALBETEC.Mercury.WebServices.UDA" %>
