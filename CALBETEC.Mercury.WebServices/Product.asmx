<%@ WebService Class="CALBETEC.Mercury.WebServices.Product" %>
