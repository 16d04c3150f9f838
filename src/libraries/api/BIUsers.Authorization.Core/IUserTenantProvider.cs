using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	/// <summary>
	/// A user tenant provider is responsible for reading a user tenant ID from the application environment.
	/// </summary>
	/// <remarks>
	/// This could be from the current web request, or for a SPA, from a user's profile.
	/// </remarks>
	public interface IUserTenantProvider
	{
		/// <summary>
		/// A null or empty result makes the details request go out without a tenantId query
		/// parameter.
		/// </summary>
		Task<string> GetTenantId(AuthorizationHandlerContext context);
	}
}
