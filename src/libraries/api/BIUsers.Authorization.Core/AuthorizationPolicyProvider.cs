/*
 * Resolves policy names for ASP.NET Core authorization. Names registered in the options come from
 * the default provider. Any other name is treated as a serialized AuthorizationRequirement and
 * built into a policy that holds only that requirement.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	public class AuthorizationPolicyProvider : DefaultAuthorizationPolicyProvider
	{
		public AuthorizationPolicyProvider(IOptions<AuthorizationOptions> options) : base(options) { }

		public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
		{
			var policy = await base.GetPolicyAsync(policyName);
			if (policy == null)
			{
				policy = new AuthorizationPolicyBuilder().AddRequirements(new[] { AuthorizationRequirement.Parse(policyName) }).Build();
			}

			return policy;
		}
	}
}
