<%@ WebService Class="CALBETEC.Mercury.WebServices.MarketingWebService" %>
