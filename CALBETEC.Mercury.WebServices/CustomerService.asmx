<%@ WebService Class="CALBETEC.Mercury.WebServices.CustomerService" %>
