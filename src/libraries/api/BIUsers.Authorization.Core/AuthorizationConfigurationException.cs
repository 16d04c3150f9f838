/*
 * Signals an invalid authorization setting, such as caching enabled with a zero expiration.
 */
using System;

namespace BIUsers.Authorization.Core
{
	public class AuthorizationConfigurationException : Exception

	{

		public AuthorizationConfigurationException(string message) : base(message) { }

	}

}
