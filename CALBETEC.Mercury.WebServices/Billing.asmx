<%@ WebService Class="CALBETEC.Mercury.WebServices.Billing" %>
