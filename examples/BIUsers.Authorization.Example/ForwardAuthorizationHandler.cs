/*
 * Copies the caller's incoming Authorization header onto each outgoing request to the
 * authorization API, so the API sees the same credentials as the current request.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace BIUsers.Authorization.Example
{
	/// <summary>
	/// Forwards the incoming request's `Authorization` header to the authorization API.
	/// </summary>
	public class ForwardAuthorizationHandler : DelegatingHandler
	{
		private readonly IHttpContextAccessor _httpContextAccessor;

		public ForwardAuthorizationHandler(IHttpContextAccessor httpContextAccessor)
		{
			_httpContextAccessor = httpContextAccessor;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// The header is read fresh from the current HttpContext on every send, so the handler
			// must run inside a request for it to have one.
			request.Headers.TryAddWithoutValidation("Authorization", _httpContextAccessor.HttpContext.Request.Headers.Authorization.ToString());
			return base.SendAsync(request, cancellationToken);
		}
	}
}
