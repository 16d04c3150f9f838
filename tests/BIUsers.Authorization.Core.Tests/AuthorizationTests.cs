/*
 * Exercises the authorization library through a real service container: BuildServices registers it
 * as an application would, but chains AuthorizationApiHandler onto the details client so every
 * outgoing request is recorded in _requests and answered with the test's JSON. Tests then check
 * policy outcomes, the evaluator and the details provider, and count recorded requests to show
 * what was cached, retried or never sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using BIPermissions.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BIUsers.Authorization.Core.Tests
{
	public class AuthorizationTests
	{
		private const string _endpoint = "http://localhost/effective-authorization-details";
		private static readonly ClaimsPrincipal _alice = SignedIn("alice");
		private static readonly ClaimsPrincipal _anonymous = new ClaimsPrincipal(new ClaimsIdentity());
		/// <summary>
		/// Per-instance list, so each test starts counting requests from zero.
		/// </summary>
		private readonly List<HttpRequestMessage> _requests = new List<HttpRequestMessage>();

		[Theory]
		[InlineData("Admin", true)]
		[InlineData("Read", false)]
		public async Task RequireWrite_LetsThroughOnlyAPermissionAtOrAboveWrite(string permission, bool expected)
		{
			// Admin ranks above Write in PermissionType, so it passes; Read ranks below and fails.
			var services = BuildServices("{\"permissionAssignments\":[{\"permissionType\":\"" + permission + "\"}]}");
			// The attribute's Policy is a name that the registered policy provider turns back into
			// a requirement.
			Assert.Equal(expected, await IsAuthorized(services, _alice, new RequireAttribute(PermissionType.Write).Policy));
		}

		[Theory]
		[InlineData("{\"organizationRoles\":[\"Member\"]}", true)]
		[InlineData("{\"permissionAssignments\":[{\"permissionType\":\"Admin\"}]}", false)]
		public async Task BareAuthorize_RequiresSomeRoleInTheTenant(string details, bool expected)
		{
			var services = BuildServices(details);
			var defaultPolicy = await services.GetRequiredService<IAuthorizationPolicyProvider>().GetDefaultPolicyAsync();
			Assert.Equal(expected, (await services.GetRequiredService<IAuthorizationService>().AuthorizeAsync(_alice, defaultPolicy)).Succeeded);
		}

		[Theory]
		[InlineData("Editor", "MEMBER", "Write", true)]
		[InlineData("Viewer", "Member", "Write", false)]
		[InlineData("Editor", "Guest", "Write", false)]
		[InlineData("Editor", "Member", "Read", false)]
		public async Task RolePolicy_AllowsHeldRolesInAnyCaseWithThePermission(string applicationRole, string organizationRole, string permission, bool expected)
		{
			// The cases show all three conditions are needed: an allowed application role, an
			// allowed organization role matched regardless of case ("MEMBER" against "member"),
			// and a permission at or above Write.
			var services = BuildServices("{\"applicationRoles\":[\"" + applicationRole + "\"],\"organizationRoles\":[\"" + organizationRole
				+ "\"],\"permissionAssignments\":[{\"permissionType\":\"" + permission + "\"}]}");
			var requirement = new AuthorizationRequirement
			{
				AllowedApplicationRoles = new[] { "editor" },
				AllowedOrganizationRoles = new[] { "member" },
				RequiredPermission = PermissionType.Write
			};
			// The requirement's string form serves as the policy name.
			Assert.Equal(expected, await IsAuthorized(services, _alice, requirement.ToString()));
		}

		[Fact]
		public async Task UserHasPermission_IsTrueWhenAnAssignmentMeetsItAndFalseWhenUnauthenticated()
		{
			var evaluator = BuildServices("{\"permissionAssignments\":[{\"permissionType\":\"Write\"}]}").GetRequiredService<IAuthorizationRequirementEvaluator>();
			Assert.True(await evaluator.UserHasPermission(_alice, PermissionType.Write, "tenant-a"));
			Assert.False(await evaluator.UserHasPermission(_anonymous, PermissionType.Write, "tenant-a"));
		}

		[Theory]
		[InlineData("0f8fad5b-d9cb-469f-a165-70867728950e", true)]
		[InlineData("00000000-0000-0000-0000-000000000000", false)]
		[InlineData("not-a-guid", false)]
		public void UserHasContactId_IsTrueOnlyForANonEmptyGuid(string contactId, bool expected)
		{
			var evaluator = BuildServices("{}").GetRequiredService<IAuthorizationRequirementEvaluator>();
			// Only a parseable, non-empty GUID counts; the all-zero GUID and a non-GUID both give
			// false.
			Assert.Equal(expected, evaluator.UserHasContactId(SignedIn("alice", new Claim("contactId", contactId))));
		}

		[Fact]
		public async Task DetailsForAUser_AreFetchedOncePerUserAndTenantUntilTheCacheEntryExpires()
		{
			// Caching on with a 2-second lifetime.
			var provider = BuildServices("{\"applicationRoles\":[\"Editor\"]}", true, 2).GetRequiredService<IAuthorizationDetailsProvider>();
			var details = await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			await provider.GetEffectiveAuthorizationDetailsAsync(SignedIn("bob"), "tenant-a");
			// Entries are keyed by user and tenant: the repeat for alice in tenant-a is served
			// from cache, while bob and tenant-b each cost a request, giving 3.
			await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-b");
			Assert.Equal(new[] { "Editor" }, details.ApplicationRoles);
			Assert.Equal(_endpoint + "?tenantId=tenant-a", _requests[0].RequestUri.AbsoluteUri);
			Assert.Equal(3, _requests.Count);
			// Waiting 2.5 seconds outlives the 2-second entry, so the next call fetches again.
			await Task.Delay(2500);
			await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			Assert.Equal(4, _requests.Count);
		}

		[Fact]
		public async Task DetailsForAUser_AreFetchedAgainAfterAFailedRequest()
		{
			var provider = BuildServices("{\"applicationRoles\":[\"Editor\"]}", true, failedRequests: 1).GetRequiredService<IAuthorizationDetailsProvider>();
			// With failedRequests 1 the first request throws and nothing is cached, so the second
			// call reaches the API and succeeds.
			await Assert.ThrowsAsync<HttpRequestException>(() => provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a"));
			var details = await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			Assert.Equal(new[] { "Editor" }, details.ApplicationRoles);
		}

		[Fact]
		public async Task DetailsForAnAccessToken_AreSentWithTheBearerTokenAndNeverCached()
		{
			var provider = BuildServices("{}", true).GetRequiredService<IAuthorizationDetailsProvider>();
			await provider.GetEffectiveAuthorizationDetailsAsync("token-1", "tenant-a");
			await provider.GetEffectiveAuthorizationDetailsAsync("token-1", "tenant-a");
			// The access-token overload bypasses the cache even with caching on: two calls, two
			// requests, each carrying the token as a bearer header.
			Assert.Equal(2, _requests.Count);
			Assert.All(_requests, request => Assert.Equal("Bearer token-1", request.Headers.Authorization.ToString()));
			Assert.Equal(_endpoint + "?tenantId=tenant-a", _requests[0].RequestUri.AbsoluteUri);
		}

		[Fact]
		public async Task UseHttpMessageHandler_RunsOnEveryRequestOfTheDetailsProvider()
		{
			var provider = BuildServices("{}").GetRequiredService<IAuthorizationDetailsProvider>();
			await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			// Caching is off by default in BuildServices, so both calls pass through the message
			// handler.
			Assert.Equal(2, _requests.Count);
		}

		[Fact]
		public async Task StaticUserTenantProvider_NamesTheTenantOfEveryCheck()
		{
			await IsAuthorized(BuildServices("{}"), _alice, new RequireAttribute(PermissionType.Read).Policy);
			// The tenant comes from StaticUserTenantProvider and is sent as the tenantId query
			// value.
			Assert.Equal("?tenantId=tenant-a", Assert.Single(_requests).RequestUri.Query);
		}

		[Fact]
		public async Task UnauthenticatedUser_IsRefusedWithoutAskingTheApi()
		{
			Assert.False(await IsAuthorized(BuildServices("{\"applicationRoles\":[\"Editor\"]}"), _anonymous, new RequireAttribute(PermissionType.Read).Policy));
			// An anonymous principal is refused before any details are fetched.
			Assert.Empty(_requests);
		}

		[Fact]
		public async Task PermissionNameTheEnumLacks_ReadsAsUnknown()
		{
			var provider = BuildServices("{\"permissionAssignments\":[{\"permissionType\":\"Owner\"}]}").GetRequiredService<IAuthorizationDetailsProvider>();
			var details = await provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a");
			// A permission name not in PermissionType deserializes as Unknown, the lowest level,
			// instead of failing.
			Assert.Equal(PermissionType.Unknown, Assert.Single(details.PermissionAssignments).PermissionType);
		}

		[Fact]
		public async Task ZeroExpirationWithCaching_IsAConfigurationError()
		{
			var provider = BuildServices("{}", true, 0).GetRequiredService<IAuthorizationDetailsProvider>();
			// A zero lifetime with caching enabled is rejected at the first fetch, not at
			// registration.
			await Assert.ThrowsAsync<AuthorizationConfigurationException>(() => provider.GetEffectiveAuthorizationDetailsAsync(_alice, "tenant-a"));
		}

		[Fact]
		public void AppendQuery_KeepsAnExistingQueryAndEscapesTheAddedValue()
		{
			var uri = DefaultAuthorizationDetailsProvider.AppendQuery(new Uri(_endpoint + "?version=2"), "tenantId", "tenant a&b");
			// The new pair is joined to the existing query with '&', and the value is escaped:
			// space becomes %20 and '&' becomes %26.
			Assert.Equal(_endpoint + "?version=2&tenantId=tenant%20a%26b", uri.AbsoluteUri);
		}

		private static ClaimsPrincipal SignedIn(string sub, params Claim[] claims)
		{
			// Giving the identity an authentication type makes it authenticated; _anonymous has
			// none and so is not.
			return new ClaimsPrincipal(new ClaimsIdentity(claims.Append(new Claim("sub", sub)), "test"));
		}

		private static async Task<bool> IsAuthorized(ServiceProvider services, ClaimsPrincipal user, string policyName)
		{
			return (await services.GetRequiredService<IAuthorizationService>().AuthorizeAsync(user, policyName)).Succeeded;
		}

		private ServiceProvider BuildServices(string details, bool enableCaching = false, double cacheEntryExpirationSeconds = 30.0, int failedRequests = 0)
		{
			var services = new ServiceCollection();
			// AuthorizationApiHandler's constructor receives this function from the container.
			services.AddSingleton<Func<HttpRequestMessage, string>>(request =>
			{
				_requests.Add(request);
				// The first failedRequests requests throw; with the default of 0 none do.
				if (_requests.Count <= failedRequests)
				{
					throw new HttpRequestException("The authorization API is unavailable.");
				}
				return details;
			});
			services.AddSingleton<IUserTenantProvider>(new StaticUserTenantProvider("tenant-a"));
			services.AddBIUserAuthorization(options =>
			{
				options.EffectiveAuthorizationDetailsEndpoint = new Uri(_endpoint);
				options.EnableCaching = enableCaching;
				options.CacheEntryExpirationSeconds = cacheEntryExpirationSeconds;
				// Replaces real network traffic for the details provider with the recording
				// handler.
				options.UseHttpMessageHandler<AuthorizationApiHandler>();
			});
			return services.BuildServiceProvider();
		}
	}
}
