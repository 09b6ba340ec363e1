using System;

namespace CALBETEC.Mercury.WebServices
{
	/// <summary>
	/// Permissions represent mercury resources and access level.
	/// </summary>
	[Serializable]
	public sealed class Permission
	{
		/// <summary>
		/// MercuryResource represents mercury resources.
		/// </summary>
		public MercuryResource MercuryResourceID;
		/// <summary>
		/// PermissionsLevel provide access level of MercuryResource.
		/// </summary>
		public PermissionLevel Access;
	}
}
