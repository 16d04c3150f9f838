using BIPermissions.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	public class DefaultAuthorizationRequirementEvaluator : IAuthorizationRequirementEvaluator
	{
		private readonly IAuthorizationDetailsProvider _authorizationDetailsProvider;

		public DefaultAuthorizationRequirementEvaluator(IAuthorizationDetailsProvider authorizationDetailsProvider)
		{
			this._authorizationDetailsProvider = authorizationDetailsProvider;
		}

		/// <returns>
		/// true if all requirements defined in the AuthorizationRequirement are met, false otherwise.
		/// </returns>
		/// <remarks>
		/// For a permission requirement will return true if any of the granted permissions meet the requirements.
		/// </remarks>
		public async Task<bool> IsAuthorized(ClaimsPrincipal user, AuthorizationRequirement requirement, string tenantId)
		{
			// Unauthenticated or missing users are refused before any details are fetched.
			if (user == null || user.Identity?.IsAuthenticated != true)
			{
				return false;
			}

			var authDetails = await _authorizationDetailsProvider.GetEffectiveAuthorizationDetailsAsync(user, tenantId);

			// if this is just a [Authorize] attribute require that the user at least has some access
			if (IsBareRequirement(requirement))
			{
				return authDetails.ApplicationRoles.Any() || authDetails.OrganizationRoles.Any();
			}
			

			// Each part must pass. An empty role list places no limit on that part.
			return CheckPermission(requirement, authDetails) &&
				   CheckRoles(requirement.AllowedApplicationRoles, authDetails.ApplicationRoles) &&
				   CheckRoles(requirement.AllowedOrganizationRoles, authDetails.OrganizationRoles);
		}
		/// <summary>
		/// Determines whether the user has greater than or equal to the required permission
		/// </summary>
		public async Task<bool> UserHasPermission(ClaimsPrincipal user, PermissionType requiredPermission, string tenantId)
		{
			if (user == null || user.Identity?.IsAuthenticated != true)
			{
				return false;
			}

			var authDetails = await _authorizationDetailsProvider.GetEffectiveAuthorizationDetailsAsync(user, tenantId);
			// Passes if any one assignment meets the required level.
			return authDetails.PermissionAssignments.Any(assignment => assignment.MeetsRequirement(requiredPermission));
		}
		/// <summary>
		/// Determines whether the user has a valid contactId claim
		/// </summary>
		public bool UserHasContactId(ClaimsPrincipal user)
		{
			if (user == null || user.Identity?.IsAuthenticated != true)
			{
				return false;
			}

			// The claim type must match "contactId" exactly. When it is absent, the default pair
			// has a null Value.
			var contactIdClaim = user.Claims.Select(c => new KeyValuePair<string, string>(c.Type, c.Value)).FirstOrDefault(x => x.Key.Equals("contactId"));
            if (contactIdClaim.Value == null || !Guid.TryParse(contactIdClaim.Value, out var contactId))
			{
				return false;
			}
			else
			{
				// A parseable but all-zero GUID is still treated as no contact.
				if (contactId == Guid.Empty)
				{
					return false;
				}
			}

			return true;
		}
		private bool CheckRoles(IReadOnlyCollection<string> allowedRoles, IReadOnlyCollection<string> actualRoles)
		{
			// if null or empty consider it allowed
			if (allowedRoles == null || !allowedRoles.Any())
			{
				return true;
			}

			// The user needs only one of the allowed roles. Names are compared ignoring case.
			return allowedRoles.Intersect(actualRoles, StringComparer.OrdinalIgnoreCase).Any();
		}

		private static bool CheckPermission(AuthorizationRequirement requirement, EffectiveAuthorizationDetails authDetails)
		{
			if (requirement.RequiredPermission == null)
			{
				// if the required permission is null it is the bare attribute requirement
				return true;
			}

			return authDetails.PermissionAssignments.Any(assignment => assignment.MeetsRequirement(requirement.RequiredPermission.PermissionType));
		}


		private bool IsBareRequirement(AuthorizationRequirement requirement)
		{

			return requirement.RequiredPermission == null
				   && (requirement.AllowedOrganizationRoles == null || !requirement.AllowedOrganizationRoles.Any())
				   && (requirement.AllowedApplicationRoles == null || !requirement.AllowedApplicationRoles.Any());
		}




	}
}
