/*
 * Permission levels in ascending order; comparisons rely on this ordering.
 */
namespace BIPermissions.Models
{
	public enum PermissionType
	{
		Unknown,
		Read,
		Write,
		Admin
	}
}
