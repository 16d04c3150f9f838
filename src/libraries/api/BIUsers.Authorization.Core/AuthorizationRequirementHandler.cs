/*
 * Connects ASP.NET Core authorization to the evaluator. For each AuthorizationRequirement, it asks
 * the tenant provider for a tenant ID, passes the user, requirement and tenant to the evaluator,
 * and calls Succeed only on a true result. A false result leaves the context untouched, so the
 * requirement stays unmet without an explicit failure.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace BIUsers.Authorization.Core
{
	public class AuthorizationRequirementHandler : AuthorizationHandler<AuthorizationRequirement>
	{
		private readonly IAuthorizationRequirementEvaluator _evaluator;
		private readonly IUserTenantProvider _tenantProvider;

		public AuthorizationRequirementHandler(IAuthorizationRequirementEvaluator evaluator, IUserTenantProvider tenantProvider)
		{
			_evaluator = evaluator;
			_tenantProvider = tenantProvider;
		}

		protected override async Task HandleRequirementAsync(
			AuthorizationHandlerContext context,
			AuthorizationRequirement requirement)
		{
			var tenantId = await _tenantProvider.GetTenantId(context);
			if (await _evaluator.IsAuthorized(context.User, requirement, tenantId))
			{
				context.Succeed(requirement);
			}
		}
	}
}
