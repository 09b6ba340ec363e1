<%@ WebService Class="CALBETEC.Mercury.WebServices.Facility" %>
