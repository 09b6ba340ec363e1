<%@ WebService Class="CALBETEC.Mercury.WebServices.CP2GenericInternetProtocol" %>
