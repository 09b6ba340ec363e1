<%@ WebService Class="CALBETEC.Mercury.WebServices.DPService" %>
