using BIPermissions.Models;
using System.Security.Claims;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	/// <summary>
	/// Provides the EffectiveAuthorizationDetails for a given `ClaimsPrincipal`
	/// </summary>
	public interface IAuthorizationDetailsProvider
	{
		/// <summary>
		/// Gets a cached instance of the EffectiveAuthorizationDetails given a `ClaimsPrincipal`
		/// </summary>
		/// <param name="user">`ClaimsPrincipal` representing user access token which contains an `sub` instance`</param>
		/// <param name="tenantId"></param>
		/// <returns>EffectiveAuthorizationDetails representing access information for a specified user.</returns>
		Task<EffectiveAuthorizationDetails> GetEffectiveAuthorizationDetailsAsync(ClaimsPrincipal user, string tenantId);

		/// <summary>
		/// Gets an instance of the EffectiveAuthorizationDetails using a provided user access token.
		/// </summary>
		/// <param name="userAccessToken">User's access token provided manually</param>
		/// <returns>EffectiveAuthorizationDetails representing access information for the provided user access token.</returns>
		Task<EffectiveAuthorizationDetails> GetEffectiveAuthorizationDetailsAsync(string userAccessToken, string tenantId);
	}
}
