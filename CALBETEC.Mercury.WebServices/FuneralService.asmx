<%@ WebService Class="CALBETEC.Mercury.WebServices.FuneralService" %>
