using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components.Customer;

namespace CALBETEC.Mercury.Components.Florist
{
    /// <summary>
    /// The florist directory (FLORIST, keyed by STORE_ID) and the wire services' product codes.
    /// </summary>
    public class FloristDataAccess : MercuryDataComponentBase
    {
        private const string SEARCH_SQL =
            "SELECT f.STORE_ID, f.MEMBER_CODE, f.NAME, f.OWNER_NAME, f.CITY_NAME, f.STATE_PROV, f.POSTAL_CODE, f.PHONE_NBR, " +
            "f.STORE_MIN, f.ROTATION_NUMBER FROM FLORIST f WHERE TRUE";

        private const string DETAILS_SQL =
            "SELECT f.STORE_ID, f.MEMBER_CODE, f.NAME, f.OWNER_NAME, f.CITY_NAME, f.STATE_PROV, f.POSTAL_CODE, f.COUNTRY_ABBREV, " +
            "f.PHONE_NBR, w.ABBR AS WIRE_SERVICE_ABBR, f.STORE_MIN, f.CALBETEC_IND, f.MERCURY_TERMINAL_IND, f.SUNDAY_DELIVERY_IND, " +
            "f.STATUS_CD, f.ROTATION_NUMBER, f.NOTES FROM FLORIST f LEFT JOIN WIRE_SERVICE w ON w.WIRE_SERVICE_ID = f.WIRE_SERVICE_ID " +
            "WHERE f.STORE_ID = @storeID";

        private const string UPDATE_NOTES_SQL = "UPDATE FLORIST SET NOTES = @notes WHERE STORE_ID = @storeID";

        private const string UPDATE_ROTATION_SQL =
            "UPDATE FLORIST SET ROTATION_NUMBER = (SELECT max(ROTATION_NUMBER) + 1 FROM FLORIST) WHERE STORE_ID = @storeID";

        private const string UPDATE_STATUS_SQL = "UPDATE FLORIST SET STATUS_CD = @statusCode WHERE STORE_ID = @storeID";

        private const string WIRE_SERVICE_PRODUCTS_SQL =
            "SELECT p.ID AS PRODUCT_ID, p.PROD_CODE, p.DESCRIPTION, w.WIRE_SERVICE_ID, s.ABBR, w.CODE FROM PRODUCT p " +
            "JOIN WIRE_PRODUCT_CODE w ON w.PRODUCT_ID = p.ID JOIN WIRE_SERVICE s ON s.WIRE_SERVICE_ID = w.WIRE_SERVICE_ID " +
            "WHERE upper(p.PROD_CODE) = upper(@productCode) ORDER BY s.ABBR, p.ID";

        public FloristDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// The florists matching every criterion given, next in rotation first, at most
        /// numberOfRecords of them. Text criteria match the start of the value, or any part of it
        /// when type is 1. storeMin and prodPrice keep the florists whose minimum order is not
        /// above them; the indicators, when 1, keep the CALBETEC members, the florists with a
        /// Mercury terminal, those delivering on Sunday; prodID keeps the florists whose wire
        /// service has a code for that product; facilityID those in the facility's postal code.
        /// </summary>
        public FloristSearchResponseDataset FloristSearch(int numberOfRecords, int type, string floristID, string city, string state,
            string zipCode, string shopName, string ownerName, string phoneNumber, int storeMin, short calbetecOnlyInd,
            short mercuryTerminalInd, short sundayDeliveryInd, int prodID, int prodPrice, string facilityID)
        {
            string match = type == 1 ? " ILIKE '%' || {0} || '%'" : " ILIKE {0} || '%'";
            SearchFilter filter = new SearchFilter(Database, SEARCH_SQL);
            filter.And("f.MEMBER_CODE" + string.Format(match, "@floristID"), "@floristID", floristID);
            filter.And("f.CITY_NAME" + string.Format(match, "@city"), "@city", city);
            filter.And("f.STATE_PROV" + string.Format(match, "@state"), "@state", state);
            filter.And("f.POSTAL_CODE" + string.Format(match, "@zipCode"), "@zipCode", zipCode);
            filter.And("f.NAME" + string.Format(match, "@shopName"), "@shopName", shopName);
            filter.And("f.OWNER_NAME" + string.Format(match, "@ownerName"), "@ownerName", ownerName);
            filter.And("f.PHONE_NBR" + string.Format(match, "@phoneNumber"), "@phoneNumber", phoneNumber);
            filter.And("f.STORE_MIN <= @storeMin", "@storeMin", storeMin > 0 ? (object)storeMin : null);
            filter.And("f.STORE_MIN <= @prodPrice", "@prodPrice", prodPrice > 0 ? (object)prodPrice : null);
            filter.And("EXISTS (SELECT 1 FROM WIRE_PRODUCT_CODE w WHERE w.PRODUCT_ID = @prodID AND w.WIRE_SERVICE_ID = f.WIRE_SERVICE_ID)",
                "@prodID", prodID > 0 ? (object)prodID : null);
            filter.And("f.POSTAL_CODE = (SELECT a.POSTAL_CODE FROM FACILITY a WHERE a.FACILITY_ID::varchar = @facilityID)",
                "@facilityID", facilityID);
            if (calbetecOnlyInd == 1)
            {
                filter.And("f.CALBETEC_IND = 1");
            }
            if (mercuryTerminalInd == 1)
            {
                filter.And("f.MERCURY_TERMINAL_IND = 1");
            }
            if (sundayDeliveryInd == 1)
            {
                filter.And("f.SUNDAY_DELIVERY_IND = 1");
            }
            filter.Append(" ORDER BY f.ROTATION_NUMBER, f.NAME, f.STORE_ID");
            if (numberOfRecords > 0)
            {
                filter.Append(" LIMIT @numberOfRecords", "@numberOfRecords", numberOfRecords);
            }

            FloristSearchResponseDataset ds = new FloristSearchResponseDataset();
            filter.Fill(ds);
            return ds;
        }

        /// <summary>
        /// Everything the directory holds on the florist; an empty table for an unknown store id.
        /// </summary>
        public FloristDetailsResponseDataset GetFloristDetails(int storeID)
        {
            FloristDetailsResponseDataset ds = new FloristDetailsResponseDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, DETAILS_SQL, ds,
                DataAccess.CreateParameter(Database, "@storeID", storeID));
            return ds;
        }

        /// <summary>
        /// Replaces the florist's notes; false for an unknown store id.
        /// </summary>
        public bool UpdateNotes(string notes, int storeID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, UPDATE_NOTES_SQL,
                DataAccess.CreateParameter(Database, "@notes", notes),
                DataAccess.CreateParameter(Database, "@storeID", storeID)) == 1;
        }

        /// <summary>
        /// Moves the florist to the end of the rotation (the florist was just used); false for an
        /// unknown store id.
        /// </summary>
        public bool UpdateRotationNumber(int storeID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, UPDATE_ROTATION_SQL,
                DataAccess.CreateParameter(Database, "@storeID", storeID)) == 1;
        }

        /// <summary>
        /// Sets the florist's status code; false for an unknown store id.
        /// </summary>
        public bool UpdateFloristStatus(int statusCode, int storeID)
        {
            return DataAccess.ExecuteNonQuery(Database, CommandType.Text, UPDATE_STATUS_SQL,
                DataAccess.CreateParameter(Database, "@statusCode", statusCode),
                DataAccess.CreateParameter(Database, "@storeID", storeID)) == 1;
        }

        /// <summary>
        /// The codes the wire services give the products with this product code.
        /// </summary>
        public WireServiceProductsResponseDataset GetWireServiceProducts(string productCode)
        {
            WireServiceProductsResponseDataset ds = new WireServiceProductsResponseDataset();
            DataAccess.ExecuteDataset(Database, CommandType.Text, WIRE_SERVICE_PRODUCTS_SQL, ds,
                DataAccess.CreateParameter(Database, "@productCode", productCode));
            return ds;
        }
    }
}
