using System.Runtime.InteropServices;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// The wrapper of the Centrus GeoStan address engine: postal codes, cities and states, and
	/// address standardization with coordinates.
	/// </summary>
	public class Geostan
	{
		#region DLLImports
		/// <summary>
		/// Verifies that GeoStan is initialized and usable.
		/// </summary>
		[DllImport("GeostanWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool VerifySetup();

		/// <summary>
		/// Initializes GeoStan with the licence password, the licence file and the dataset folder.
		/// </summary>
		[DllImport("GeostanWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool Initialize(int password, string licenseFile, string datasetPath);

		/// <summary>
		/// Fills postalCodes with the postal codes that a full or partial code stands for.
		/// </summary>
		[DllImport("GeostanWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool VerifyPostalCode(string postalCode, string country,
			[In, Out] PostalCodeList[] postalCodes, ref int numberOfRecords);

		/// <summary>
		/// Fills cityStates with the cities and states of a postal code.
		/// </summary>
		[DllImport("GeostanWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool GetCityState(string postalCode, string country,
			[In, Out] CityState[] cityStates, ref int numberOfRecords);

		/// <summary>
		/// Standardizes an address: writes the matches into the MatchedAddress block at
		/// result.AddressMatched and sets their number and match status; with no match the input
		/// is the only item.
		/// </summary>
		[DllImport("GeostanWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool GetValidatedAddress(string firmName, string addressLine1, string addressLine2,
			string city, string state, string postalCode, string country, bool maintainExtraAddressLines,
			bool upgradeToMostProbableMatch, ref AddressTemporaryResult result);

		/// <summary>
		/// Returns the GeoStan error string.
		/// </summary>
		[DllImport("GeostanWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool GetErrorString([In, Out] char[] errorString, int size);
		#endregion
	}
}
