/*
 * Lets a controller or action demand a permission type. The constructor turns the type into a
 * prefixed JSON policy name, which AuthorizationPolicyProvider later parses back into an
 * AuthorizationRequirement. Several of these attributes may be applied to one target.
 */
using BIPermissions.Models;
using Microsoft.AspNetCore.Authorization;
using System;

namespace BIUsers.Authorization.Core
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
	public class RequireAttribute : AuthorizeAttribute
	{
		public RequireAttribute(PermissionType permissionType) : base(BuildPolicy(permissionType)) { }

		private static string BuildPolicy(PermissionType permissionType)
		{
			return new AuthorizationRequirement
			{
				RequiredPermission = new AuthorizationRequirement.Permission(permissionType)
			}.ToString();
		}

	}
}
