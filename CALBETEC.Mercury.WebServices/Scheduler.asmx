<%@ WebService Class="CALBETEC.Mercury.WebServices.Scheduler" %>
