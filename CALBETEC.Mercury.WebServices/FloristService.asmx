<%@ WebService Class="CALBETEC.Mercury.WebServices.FloristService" %>
