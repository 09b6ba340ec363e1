<%@ WebService Class="CALBETEC.Mercury.WebServices.AddressVerificationService" %>
