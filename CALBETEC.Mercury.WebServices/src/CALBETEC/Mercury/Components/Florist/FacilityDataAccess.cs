using System;
using System.Collections.Generic;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;
using CALBETEC.Mercury.Components.Customer;

namespace CALBETEC.Mercury.Components.Florist
{
    /// <summary>
    /// Nursing homes, funeral homes and hospitals.
    /// </summary>
    public class FacilityDataAccess : MercuryDataComponentBase
    {
        private const string SEARCH_SQL =
            "SELECT f.FACILITY_ID, f.NAME, f.NURSING_IND, f.FUNERAL_IND, f.HOSPITAL_IND, f.ADDRESS, f.CITY_NAME, f.STATE_PROV, " +
            "f.POSTAL_CODE, f.PHONE_NBR FROM FACILITY f WHERE TRUE";

        /// <summary>
        /// The columns the primary and the secondary search text match, by search type: 0 name and
        /// city, 1 city and state, 2 postal code and name.
        /// </summary>
        private static readonly string[][] SEARCH_COLUMNS =
        {
            new string[] { "f.NAME", "f.CITY_NAME" },
            new string[] { "f.CITY_NAME", "f.STATE_PROV" },
            new string[] { "f.POSTAL_CODE", "f.NAME" }
        };

        public FacilityDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// A page of the facilities, by name: numberOfRecords of them from record startRecord on
        /// (the first is 1). The search texts match the start of the columns searchType picks; the
        /// indicators set to 1 pick the kinds of facility, all kinds when none is.
        /// </summary>
        public FacilitySearchDataSet FacilitySearch(int searchType, int startRecord, int numberOfRecords, string searchPrimary,
            string searchSecondary, int nursingInd, int funeralInd, int hospitalInd)
        {
            if (searchType < 0 || searchType >= SEARCH_COLUMNS.Length)
            {
                throw new MercuryException("Unknown facility search type " + searchType + ".", MercuryErrorCode.DataConversionError);
            }
            SearchFilter filter = new SearchFilter(Database, SEARCH_SQL);
            filter.And(SEARCH_COLUMNS[searchType][0] + " ILIKE @primary || '%'", "@primary", searchPrimary);
            filter.And(SEARCH_COLUMNS[searchType][1] + " ILIKE @secondary || '%'", "@secondary", searchSecondary);
            List<string> kinds = new List<string>();
            if (nursingInd == 1)
            {
                kinds.Add("f.NURSING_IND = 1");
            }
            if (funeralInd == 1)
            {
                kinds.Add("f.FUNERAL_IND = 1");
            }
            if (hospitalInd == 1)
            {
                kinds.Add("f.HOSPITAL_IND = 1");
            }
            if (kinds.Count > 0)
            {
                filter.And("(" + string.Join(" OR ", kinds) + ")");
            }
            filter.Append(" ORDER BY f.NAME, f.FACILITY_ID OFFSET @offset", "@offset", Math.Max(startRecord - 1, 0));
            if (numberOfRecords > 0)
            {
                filter.Append(" LIMIT @numberOfRecords", "@numberOfRecords", numberOfRecords);
            }

            FacilitySearchDataSet ds = new FacilitySearchDataSet();
            filter.Fill(ds);
            return ds;
        }
    }
}
