/*
 * Wires a minimal web app to the authorization library: callers are signed in from their bearer
 * header, every check names one tenant from configuration, and details come from the configured
 * API with the caller's header forwarded.
 */
using System;
using BIPermissions.Models;
using BIUsers.Authorization.Core;
using BIUsers.Authorization.Example;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddHttpContextAccessor();
builder.Services.AddAuthentication(BearerSignInHandler.SchemeName)
	.AddScheme<AuthenticationSchemeOptions, BearerSignInHandler>(BearerSignInHandler.SchemeName, null);
// Every user is checked against the single TenantId read from configuration.
builder.Services.AddSingleton<IUserTenantProvider>(new StaticUserTenantProvider(builder.Configuration["TenantId"]));
builder.Services.AddBIUserAuthorization(options =>
{
	options.EffectiveAuthorizationDetailsEndpoint = new Uri(builder.Configuration["AuthorizationApi"]);
	options.EnableCaching = true;
	// The handler type is registered and chained onto the details provider's HttpClient by
	// AddBIUserAuthorization.
	options.UseHttpMessageHandler<ForwardAuthorizationHandler>();
});

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapGet("/reports", [Authorize] () => "reports");
// POST needs a Write-or-higher permission assignment, while GET uses the default policy.
app.MapPost("/reports", [Require(PermissionType.Write)] () => "report saved");
app.Run();
