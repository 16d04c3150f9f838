// Stand-in for the authorization API (the maker's server, not to be had here): answers each user's effective authorization details from users.json.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.CreateBuilder(args).Build();
var users = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, JsonElement>>>(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "users.json")));

app.MapGet("/effective-authorization-details", (HttpRequest request) =>
{
	var authorization = request.Headers.Authorization.ToString();
	if (!authorization.StartsWith("Bearer ") || !users.TryGetValue(authorization.Substring("Bearer ".Length), out var tenants))
	{
		return Results.Unauthorized();
	}

	return tenants.TryGetValue(request.Query["tenantId"].ToString(), out var details) ? Results.Json(details) : Results.Json(new { });
});

app.Run();
