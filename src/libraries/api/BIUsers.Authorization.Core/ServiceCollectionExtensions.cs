/*
 * Registers the authorization library: options, a memory cache, a default policy, the policy
 * provider, the requirement handler and evaluator, and a typed HttpClient for the details
 * provider, optionally with one extra message handler.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace BIUsers.Authorization.Core
{
	public static class ServiceCollectionExtensions
	{
		public static IServiceCollection AddBIUserAuthorization(this IServiceCollection services, Action<BIUserAuthorizationApiOptions> configure)
		{
			// The options are built once here so HttpHandlerType can be read during registration;
			// configure also runs again later through the options system.
			var options = new BIUserAuthorizationApiOptions();
			configure(options);
			services.Configure(configure);
			services.AddMemoryCache();
			services.AddAuthorization(authorizationOptions =>
			{
				// A bare [Authorize] gets an AuthorizationRequirement with no settings; the tests
				// expect it to pass only when the user holds some role in the tenant.
				authorizationOptions.DefaultPolicy = new AuthorizationPolicyBuilder().AddRequirements(new AuthorizationRequirement()).Build();
			});
			services.AddSingleton<IAuthorizationPolicyProvider, AuthorizationPolicyProvider>();
			services.AddTransient<IAuthorizationHandler, AuthorizationRequirementHandler>();
			services.AddTransient<IAuthorizationRequirementEvaluator, DefaultAuthorizationRequirementEvaluator>();
			var httpClientBuilder = services.AddHttpClient<IAuthorizationDetailsProvider, DefaultAuthorizationDetailsProvider>();
			if (options.HttpHandlerType != null)
			{
				services.AddTransient(options.HttpHandlerType);
				// The handler type must derive from DelegatingHandler, or this cast fails when the
				// client is created.
				httpClientBuilder.AddHttpMessageHandler(provider => (DelegatingHandler)provider.GetRequiredService(options.HttpHandlerType));
			}

			return services;
		}
	}
}
