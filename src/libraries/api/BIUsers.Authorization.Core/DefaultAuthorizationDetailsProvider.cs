/*
 * Fetches a user's effective authorization details with an HTTP GET to the configured endpoint,
 * adding the tenant ID as a query parameter when one is given. The ClaimsPrincipal overload can
 * cache the pending task in IMemoryCache, keyed by the user's "sub" claim and the tenant ID. The
 * token overload always sends a fresh request with the given bearer token. Responses are read as
 * JSON with case-insensitive property names, and permission types are parsed from strings.
 */
using BIPermissions.Models;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace BIUsers.Authorization.Core
{
	public class DefaultAuthorizationDetailsProvider : IAuthorizationDetailsProvider
	{
		static DefaultAuthorizationDetailsProvider()
		{
			_jsonSerializerOptions = new JsonSerializerOptions
			{
				PropertyNameCaseInsensitive = true
			};
			_jsonSerializerOptions.Converters.Add(new PermissionTypeConverter());

		}
		public DefaultAuthorizationDetailsProvider(IOptions<BIUserAuthorizationApiOptions> userAuthorizationApiOptions, HttpClient httpClient, IMemoryCache memoryCache,ILogger<DefaultAuthorizationDetailsProvider> logger)
		{
			_options = userAuthorizationApiOptions;
			_httpClient = httpClient;
			_memoryCache = memoryCache;
			this._logger = logger;
		}

		public virtual Task<EffectiveAuthorizationDetails> GetEffectiveAuthorizationDetailsAsync(ClaimsPrincipal user, string tenantId)
		{
			var enabled = _options.Value.EnableCaching;
			var expiration = _options.Value.CacheEntryExpirationSeconds;

			if (enabled)
			{
				// Zero is rejected as a configuration error. A negative value skips the expiration
				// setting below, so such entries get no absolute expiry.
				if (expiration == 0)
				{
					throw new AuthorizationConfigurationException("If caching is not desired. Please set EnableCaching equal to false");
				}

				// The cached value is the Task itself, so callers arriving after the entry exists
				// reuse the same request. The (sub, tenantId) tuple key gives each user and tenant
				// pair its own entry.
				return _memoryCache.GetOrCreate(
					(user.FindFirst("sub").Value, tenantId),
					entry =>
					{
						_logger.LogWarning("Cache miss for `GetEffectiveAuthorizationDetailsAsync` (userId: {userId})", user.FindFirst("sub").Value);
						if (expiration > 0)
						{
							entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(expiration);
						}

						// If the fetch faults or is cancelled, the continuation cancels this token
						// and expires the entry, so the next call retries instead of reusing the
						// failed task. A successful task stays cached until its expiration.
						var failed = new CancellationTokenSource();
						entry.AddExpirationToken(new CancellationChangeToken(failed.Token));
						// No token override is passed here, so this request sets no Authorization
						// header of its own.
						var details = GetEffectiveAuthorizationDetailsAsyncImpl(tenantId);
						details.ContinueWith(_ => failed.Cancel(), TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);
						return details;
					});
			}
			
			return GetEffectiveAuthorizationDetailsAsyncImpl(tenantId);
		}

		public Task<EffectiveAuthorizationDetails> GetEffectiveAuthorizationDetailsAsync(string userAccessToken, string tenantId)
		{
			return GetEffectiveAuthorizationDetailsAsyncImpl(tenantId, userAccessToken);
		}

		private async Task<EffectiveAuthorizationDetails> GetEffectiveAuthorizationDetailsAsyncImpl(string tenantId, string userAccessTokenOverride = null)
		{
			var uri = string.IsNullOrEmpty(tenantId) ? 
				_options.Value.EffectiveAuthorizationDetailsEndpoint : 
				AppendQuery(_options.Value.EffectiveAuthorizationDetailsEndpoint, "tenantId", tenantId);
			var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
			if (userAccessTokenOverride != null)
			{
				httpRequestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", userAccessTokenOverride);
			}
			var response = await _httpClient.SendAsync(httpRequestMessage);
			// Any non-success status throws HttpRequestException. On the cached path, that faults
			// the task and evicts the entry.
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadFromJsonAsync<EffectiveAuthorizationDetails>(_jsonSerializerOptions);
		}

		private readonly IOptions<BIUserAuthorizationApiOptions> _options;
		private readonly HttpClient _httpClient;
		private static readonly JsonSerializerOptions _jsonSerializerOptions;
		private readonly IMemoryCache _memoryCache;
		private readonly ILogger<DefaultAuthorizationDetailsProvider> _logger;

		private class PermissionTypeConverter : JsonConverter<PermissionType>
		{
			public override PermissionType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
			{
				// Matches names case-insensitively. Any unrecognised string maps to
				// PermissionType.Unknown instead of failing the whole deserialization.
				return Enum.TryParse(reader.GetString(), true, out PermissionType result)
					? result
					: PermissionType.Unknown;
			}

			public override void Write(Utf8JsonWriter writer, PermissionType value, JsonSerializerOptions options)
			{
				writer.WriteStringValue(value.ToString());
			}
		}
		/// <summary>
		/// UriBuilder.Query includes the leading "?", so Substring(1) drops it before appending.
		/// Example: query "?a=1", name "tenantId" and value "t 1" give "a=1&amp;tenantId=t%201".
		/// </summary>
		public static Uri AppendQuery(Uri uri, string name, string value)
		{
			var uriBuilder = new UriBuilder(uri);

			if (string.IsNullOrEmpty(uriBuilder.Query))
			{
				uriBuilder.Query = name + "=" + value;
			}
			else
			{
				uriBuilder.Query = uriBuilder.Query.Substring(1) + "&" + Uri.EscapeDataString(name) + "=" +
								   Uri.EscapeDataString(value);
			}

			return uriBuilder.Uri;
		}
	}
}
