<%@ WebService Class="CALBETEC.Mercury.WebServices.CrossPlatform" %>
