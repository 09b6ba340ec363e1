<%@ WebService Class="CALBETEC.Mercury.WebServices.Email" %>
