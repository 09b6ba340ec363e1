<%@ WebService Class="CALBETEC.Mercury.WebServices.Framework" %>
