<%@ WebService Class="CALBETEC.Mercury.WebServices.PictureService" %>
