<%@ WebService Class="CALBETEC.Mercury.WebServices.CreditCard" %>
