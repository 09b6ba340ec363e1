<%@ WebService Class="CALBETEC.Mercury.WebServices.Employee" %>
