<%@ WebService Class="CALBETEC.Mercury.WebServices.MessageService" %>
