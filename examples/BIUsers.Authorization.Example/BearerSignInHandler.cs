// Stand-in for sign-in, which is not rebuilt here: accepts `Authorization: Bearer <token>` and signs the caller in with a `sub` claim equal to the token.
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BIUsers.Authorization.Example
{
	public class BearerSignInHandler : AuthenticationHandler<AuthenticationSchemeOptions>
	{
		public const string SchemeName = "Bearer";

		public BearerSignInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder) : base(options, logger, encoder) { }

		protected override Task<AuthenticateResult> HandleAuthenticateAsync()
		{
			var authorization = Request.Headers.Authorization.ToString();
			// A missing header reads as an empty string and the prefix match is case-sensitive.
			// Either way NoResult leaves the caller anonymous instead of failing the request.
			if (!authorization.StartsWith("Bearer "))
			{
				return Task.FromResult(AuthenticateResult.NoResult());
			}

			// Giving the scheme name as authentication type makes the identity authenticated.
			// "Bearer " with nothing after it still signs in, with an empty sub.
			var identity = new ClaimsIdentity(new[] { new Claim("sub", authorization.Substring("Bearer ".Length)) }, SchemeName);
			return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
		}
	}
}
