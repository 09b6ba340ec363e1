using System;
using System.Runtime.InteropServices;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// How an address matched.
	/// </summary>
	public enum AddressMatchStatus
	{
		None = 0,
		Matched = 1
	}

	/// <summary>
	/// One postal code from GeoStan.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct PostalCodeList
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
		public string PostalCode;
	}

	/// <summary>
	/// A city and state of a postal code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct CityState
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string CityName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string StateName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
		public string PostalCode;
	}

	/// <summary>
	/// A standardized address with its coordinates (degrees, as text).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct MatchedAddress
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string FirmName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
		public string AddressLine1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
		public string AddressLine2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string City;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string State;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
		public string PostalCode;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string Country;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string Latitude;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string Longitude;
	}

	/// <summary>
	/// A MatchedAddress read back from GeoStan's block (Marshal.PtrToStructure into an object
	/// needs a class); the same layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public class GetAddress
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string FirmName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
		public string AddressLine1;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1000)]
		public string AddressLine2;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string City;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string State;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
		public string PostalCode;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
		public string Country;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string Latitude;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string Longitude;
	}

	/// <summary>
	/// GeoStan's answer to GetValidatedAddress: a block of MatchedAddress slots, how many it
	/// filled and the match status.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AddressTemporaryResult
	{
		public IntPtr AddressMatched;
		public AddressMatchStatus MatchStatus;
		public int NumberOfItems;
	}

	/// <summary>
	/// The validated addresses.
	/// </summary>
	public struct AddressResult
	{
		public AddressMatchStatus MatchStatus;
		public int NumberOfItems;
		public MatchedAddress[] AddressMatched;
	}

	/// <summary>
	/// A delivery zone an address lies in.
	/// </summary>
	public struct MatchedDeliveryZones
	{
		public int ZoneID;
		public string ZoneCode;
		public string ZonePostalCode;
	}

	/// <summary>
	/// An address with the delivery zones it lies in.
	/// </summary>
	public struct MatchedAddressZoneAssignment
	{
		public MatchedAddress Address;
		public int NumberOfItems;
		public MatchedDeliveryZones[] MatchedDeliveryZone;
	}

	/// <summary>
	/// The validated addresses with their delivery zones.
	/// </summary>
	public struct AddressZoneAssignmentResult
	{
		public AddressMatchStatus MatchStatus;
		public int NumberOfItems;
		public MatchedAddressZoneAssignment[] AddressMatched;
	}

	/// <summary>
	/// The temporary MIF and MID files of a map delivery zone.
	/// </summary>
	public class MIFMIDZoneID
	{
		public string MIFFileName;
		public string MIDFileName;
		public int DeliveryZoneID;
		public string Code;
		public string PostalCode;
	}
}
