/*
 * One granted permission, matched by enum order against a required level.
 */
namespace BIPermissions.Models
{
	public class PermissionAssignment
	{
		public PermissionType PermissionType { get; set; }

		public bool MeetsRequirement(PermissionType requiredPermission)
		{
			return PermissionType >= requiredPermission;
		}
	}
}
