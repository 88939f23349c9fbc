/*
 * Authenticates non-browser requests that carry a bearer token. The handler encrypts the token
 * with KeyCipher, looks the user up in UserCache by that value, and refuses unknown or locked
 * users. On success it issues a ticket with name and user-key claims under the OAuth scheme.
 * Browser requests get NoResult so that other schemes can handle them. Every non-browser request
 * gets the WWW-Authenticate value "Bearer", which RopcgResponseMiddleware checks when it rewrites
 * 401 bodies.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using Oblatix.ManicTime.Server.Controllers.Api;
using Oblatix.ManicTime.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgAuthenticationHandler : AuthenticationHandler<RopcgAuthenticationOptions>
    {
        readonly UserCache _userCache;

        public RopcgAuthenticationHandler(
            UserCache userCache,
            IOptionsMonitor<RopcgAuthenticationOptions> options,
            ILoggerFactory logger, System.Text.Encodings.Web.UrlEncoder encoder)
            : base(options, logger, encoder)
        {
            _userCache = userCache;
        }


        protected override async System.Threading.Tasks.Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (!ApiHelper.IsNonBrowserRequest(Request))
            {
                return AuthenticateResult.NoResult();
            }

            string authorization = Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization];
            // This is appended before any check, so failures and successes alike carry the exact
            // "Bearer" marker.
            Response.Headers.Append(Microsoft.Net.Http.Headers.HeaderNames.WWWAuthenticate, "Bearer");
            if (string.IsNullOrEmpty(authorization))
            {
                return AuthenticateResult.Fail("Authorization header is not present.");
            }

            // The match ignores case, so "bearer abc" is accepted.
            if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return AuthenticateResult.Fail("Invalid authorization header.");
            }

            // Surrounding spaces are trimmed, so "Bearer  abc " yields "abc".
            string token = authorization.Substring("Bearer ".Length).Trim();

            if (string.IsNullOrEmpty(token))
            {
                return AuthenticateResult.Fail("Invalid token.");
            }

            var ticket = await CreateTicketAsync(token);

            return ticket == null
                ? AuthenticateResult.Fail("Invalid token.")
                : AuthenticateResult.Success(ticket);
        }

        /// <summary>
        /// Returns null for every rejection, and HandleAuthenticateAsync maps null to "Invalid
        /// token.". The method is virtual, so subclasses can replace how tickets are built.
        /// </summary>
        protected virtual async System.Threading.Tasks.Task<AuthenticationTicket> CreateTicketAsync(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            // The cache is queried with the encrypted form of the token. A match therefore needs
            // the same token to encrypt to the same stored string.
            string accessToken = KeyCipher.EncryptText(token);

            var user = _userCache.GetByAccessToken(accessToken);
            if (user == null)
            {
                return null;
            }

            // A user with any LockSecret set is refused exactly like an unknown token.
            if (user.LockSecret != null)
            {
                return null;
            }

            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, user.Name),
                new Claim(ClaimTypes.NameIdentifier, user.UserKey),
            };

            var claimsIdentity = new ClaimsIdentity(claims, "Token");

            var authenticationTicket = new AuthenticationTicket(
                new ClaimsPrincipal(claimsIdentity),
                new AuthenticationProperties { IsPersistent = false, AllowRefresh = false },
                ServerAuthenticationSchemes.OAuth);

            return await System.Threading.Tasks.Task.FromResult(authenticationTicket);
        }
    }
}
