using System.Runtime.InteropServices;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// see http://www.mapinfo.com/ ; GeoSpatial Route Planner for Mapinfo.
	/// </summary>
	public class SpatialPlus
	{
		#region DLLImports
		/// <summary>
		/// Verifies that spatialplus setup correctly.  See Mapinfo website for spatialplus installation.	
		/// </summary>
		/// <returns></returns>
		[DllImport("SpatialPlusWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool VerifySetup();

		/// <summary>
		/// Initializes Mapinfo Spatialplus 
		/// </summary>
		/// <param name="password"></param>
		/// <param name="licenseFile"></param>
		/// <returns></returns>
		[DllImport("SpatialPlusWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool Initialize(int password, string licenseFile);

		/// <summary>
		/// Returns the zoneid given latitude and longitude coordinates.
		/// </summary>
		/// <param name="mifFileName"></param>
		/// <param name="latitude"></param>
		/// <param name="longitude"></param>
		/// <returns></returns>
		[DllImport("SpatialPlusWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetMatchedZone( string mifFileName, 
			int latitude,
			int longitude
			);

		/// <summary>
		/// Returns Mapinfo error string.
		/// </summary>
		/// <param name="errorString">Receives error string</param>
		/// <param name="size">Size of the error string</param>
		/// <returns></returns>
		[DllImport("SpatialPlusWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool GetErrorString(
			[In,Out]char[] errorString, 
			int size);

		/// <summary>
		/// Frees Mapinfo COM resources that are used for the search string.
		/// </summary>
		[DllImport("SpatialPlusWrapper.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]        
		public static extern void CleanUp();
		#endregion
	}
}
