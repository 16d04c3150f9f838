/*
 * Carries a user's roles and permission assignments for one tenant; every collection defaults to
 * empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace BIPermissions.Models
{
	public class EffectiveAuthorizationDetails
	{
		public IReadOnlyCollection<string> ApplicationRoles { get; set; } = Array.Empty<string>();

		public IReadOnlyCollection<string> OrganizationRoles { get; set; } = Array.Empty<string>();

		public IReadOnlyCollection<PermissionAssignment> PermissionAssignments { get; set; } = Array.Empty<PermissionAssignment>();
	}
}
