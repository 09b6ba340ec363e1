using System;
using System.Data;
using CALBETEC.Mercury.Common;
using CALBETEC.Mercury.Common.Data;

namespace CALBETEC.Mercury.Components.OrderEntry
{
    /// <summary>
    /// Order-entry look-ups shared by several screens.
    /// </summary>
    public class CommonDataAccess : MercuryDataComponentBase
    {
        private const string ABBREVIATION_SQL =
            "SELECT SHORTHAND, LONGHAND, ABBREV, FIRM_NAME, ADDRESS, CITY_NAME, POSTAL_CODE, PHONE_NBR, OCCASION_ID " +
            "FROM ABBREVIATION WHERE upper(SHORTHAND) = upper(@input)";

        public CommonDataAccess() : base(Database.Mercury)
        {
        }

        /// <summary>
        /// Expands the shorthand a clerk typed (a funeral home, a hospital ...) into its long
        /// form, firm, address, phone and occasion; the case of the input does not matter.
        /// </summary>
        public AbbreviationDataSet GetAbbrevDetail(string input)
        {
            if (input == null || input.Trim().Length == 0)
            {
                throw new MercuryException("An abbreviation is needed.");
            }
            return (AbbreviationDataSet)DataAccess.ExecuteDataset(Database, CommandType.Text, ABBREVIATION_SQL, new AbbreviationDataSet(),
                DataAccess.CreateParameter(Database, "@input", input.Trim()));
        }
    }
}
