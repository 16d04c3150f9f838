/*
 * Defines the contract the requirement handler uses to decide authorization for a user,
 * requirement and tenant, plus separate permission and contactId checks.
 */
using BIPermissions.Models;
using System.Security.Claims;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	public interface IAuthorizationRequirementEvaluator
	{
		Task<bool> IsAuthorized(ClaimsPrincipal user, AuthorizationRequirement requirement, string tenantId);
		Task<bool> UserHasPermission(ClaimsPrincipal user, PermissionType requiredPermission, string tenantId);
		bool UserHasContactId(ClaimsPrincipal user);
	}
}
