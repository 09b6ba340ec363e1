<%@ WebService Class="CALBETEC.Mercury.WebServices.OrderEntryService" %>
