<%@ WebService Class="CALBETEC.Mercury.WebServices.DashboardService" %>
