/*
 * Converts a requirement (a permission plus the allowed application and organization roles) to a
 * policy-name string and back. ToString writes a fixed prefix followed by the object's JSON, and
 * Parse strips that prefix and deserializes the rest. RequireAttribute builds names this way, and
 * AuthorizationPolicyProvider parses them.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using BIPermissions.Models;
using Microsoft.AspNetCore.Authorization;

namespace BIUsers.Authorization.Core
{
	public class AuthorizationRequirement : IAuthorizationRequirement
	{
		private const string _prefix = "__AuthorizationRequirement__:";
		public Permission RequiredPermission { get; set; }

		public IReadOnlyCollection<string> AllowedApplicationRoles { get; set; } = _empty;

		public IReadOnlyCollection<string> AllowedOrganizationRoles { get; set; } = _empty;

        public static bool IsAuthorizationRequirement(string policy)
		{
			return policy.StartsWith(_prefix);
		}

		public static AuthorizationRequirement Parse(string value)
		{
			// Returns null for any string without the prefix instead of throwing. If the text
			// after the prefix is malformed JSON, Deserialize throws.
			return IsAuthorizationRequirement(value) ? 
				JsonSerializer.Deserialize<AuthorizationRequirement>(value.Substring(_prefix.Length)) : 
				null;
		}

		public override string ToString()
		{
			return _prefix + JsonSerializer.Serialize(this);
		}

		private static readonly string[] _empty = Array.Empty<string>();

		public class Permission
		{
			public Permission() { }
			public Permission(PermissionType permissionType)
			{
				PermissionType = permissionType;
			}
			public PermissionType PermissionType { get; set; }

			/// <summary>
			/// Equality and the hash code depend only on PermissionType, so two instances with the
			/// same type compare equal.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is Permission other &&
					   PermissionType == other.PermissionType;
			}

			public override int GetHashCode()
			{
				return HashCode.Combine(PermissionType);
			}
			public static implicit operator Permission(PermissionType p) => new Permission(p);
		}
    }
}
