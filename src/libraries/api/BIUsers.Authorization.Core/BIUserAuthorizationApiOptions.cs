/*
 * Holds the settings for fetching authorization details: the endpoint, whether to cache and for
 * how long (30 seconds unless set), and an optional DelegatingHandler type recorded by
 * UseHttpMessageHandler.
 */
using System;
using System.Net.Http;

namespace BIUsers.Authorization.Core
{
	public class BIUserAuthorizationApiOptions
	{
		public Uri EffectiveAuthorizationDetailsEndpoint { get; set; }
		public bool EnableCaching { get; set; }
		public double CacheEntryExpirationSeconds { get; set; } = 30.0;

		public void UseHttpMessageHandler<THandler>() where THandler : DelegatingHandler
		{
			HttpHandlerType = typeof(THandler);
		}

		public Type HttpHandlerType { get; private set; }
	}
}
