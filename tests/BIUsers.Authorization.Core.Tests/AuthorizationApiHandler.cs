using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core.Tests
{
	/// <summary>
	/// The authorization API's side in the tests: answers each request with the JSON that the test's own function gives for it.
	/// </summary>
	public class AuthorizationApiHandler : DelegatingHandler
	{
		private readonly Func<HttpRequestMessage, string> _answer;

		public AuthorizationApiHandler(Func<HttpRequestMessage, string> answer)
		{
			_answer = answer;
		}

		/// <summary>
		/// Never calls the inner handler, so nothing reaches the network. Every answer is 200, and
		/// an exception from the function fails the request.
		/// </summary>
		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
			{
				Content = new StringContent(_answer(request), Encoding.UTF8, "application/json")
			});
		}
	}
}
