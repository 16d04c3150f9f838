using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	/// <summary>
	/// A user tenant provider that always returns the customer-provided tenant ID.
	/// </summary>
	public class StaticUserTenantProvider : IUserTenantProvider
	{
		/// <summary>
		/// A single completed task is reused for every call, and the context is ignored, so every
		/// request gets the same tenant.
		/// </summary>
		private readonly Task<string> _tenantIdTask;
		public StaticUserTenantProvider(string tenantId)
		{
			_tenantIdTask = Task.FromResult(tenantId);
		}
		public Task<string> GetTenantId(AuthorizationHandlerContext context)
		{
			return _tenantIdTask;
		}
	}
}
