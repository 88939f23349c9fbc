/*
 * Serves a token endpoint at the configured path and passes every other request on to the rest of
 * the pipeline. A request at that path must be a form POST with grant_type "password" plus a
 * username and password. The credentials are checked against the user database and the password
 * hasher, and the user's stored token is decrypted and returned as JSON. Each failure writes
 * status 400 with an error code and does not call the next middleware. The per-request services
 * come in through Invoke, while the options are read once in the constructor.
 */
using System;
using System.Linq;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgMiddleware
    {
        readonly RequestDelegate _next;
        readonly RopcgOptions _options;

        public RopcgMiddleware(
            RequestDelegate next,
            IOptions<RopcgOptions> options)
        {
            _next = next;
            // Value is read once here, so the token path is fixed for the lifetime of this
            // middleware instance.
            _options = options.Value;
        }

        public async System.Threading.Tasks.Task Invoke(
            HttpContext context,
            IUserDatabase userDatabase,
            PasswordHasher passwordHasher)
        {
            // Ordinal comparison is case-sensitive, so "/Token" does not match "/token".
            if (!context.Request.Path.Equals(_options.TokenPath, StringComparison.Ordinal))
            {
                await _next(context);
                return;
            }

            // The method check is also case-sensitive. HasFormContentType accepts only url-encoded
            // or multipart bodies.
            if (!context.Request.Method.Equals("POST") || !context.Request.HasFormContentType)
            {
                await WriteResponseAsync(
                    context,
                    StatusCodes.Status400BadRequest,
                    new RopcgResponse
                    {
                        Error = RopcgContants.Errors.InvalidRequest
                    },
                    default);

                return;
            }

            // A missing or repeated grant_type fails this comparison and gets
            // unsupported_grant_type rather than invalid_request.
            if (context.Request.Form[RopcgContants.Parameters.GrantType] != RopcgContants.GrantTypes.Password)
            {
                await WriteResponseAsync(
                    context,
                    StatusCodes.Status400BadRequest,
                    new RopcgResponse
                    {
                        Error = RopcgContants.Errors.UnsupportedGrantType
                    },
                    default);

                return;
            }

            // If a field repeats, the conversion to string joins the values with commas.
            string username = context.Request.Form["username"];
            string password = context.Request.Form["password"];

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                await WriteResponseAsync(
                    context,
                    StatusCodes.Status400BadRequest,
                    new RopcgResponse
                    {
                        Error = RopcgContants.Errors.InvalidRequest
                    },
                    default);

                return;
            }

            var res = await TryAuthenticateAsync(username, password, userDatabase, passwordHasher, default);
            // Item1 is false for an unknown user, a locked user, a wrong password or a missing
            // stored token, and all of these get the same invalid_grant.
            if (!res.Item1)
            {
                await WriteResponseAsync(
                    context,
                    StatusCodes.Status400BadRequest,
                    new RopcgResponse
                    {
                        Error = RopcgContants.Errors.InvalidGrant
                    },
                    default);

                return;
            }

            // Only Token is set, so the body is {"token": "..."} with the error fields omitted.
            await WriteResponseAsync(
                context,
                StatusCodes.Status200OK,
                new RopcgResponse
                {
                    Token = res.Item2
                },
                default);
        }

        /// <summary>
        /// Adds WWW-Authenticate "Bearer" to 400 and 200 replies too. RopcgResponseMiddleware
        /// rewrites only 401s, so these bodies are left as written.
        /// </summary>
        async System.Threading.Tasks.Task WriteResponseAsync(
            HttpContext context,
            int statusCode,
            object response,
            System.Threading.CancellationToken cancellationToken)
        {
            using (Profiler.Task("RopcgMiddleware.WriteResponse", null))
            {
                context.Response.Headers.Append(Microsoft.Net.Http.Headers.HeaderNames.WWWAuthenticate, RopcgContants.TokenTypes.Bearer);

                context.Response.Headers.Append(Microsoft.Net.Http.Headers.HeaderNames.ContentType, Oblatix.ManicTime.Shared.Http.MediaTypes.ApplicationJson);

                context.Response.StatusCode = statusCode;

                await context.Response.WriteAsync(
                    JsonConvert.SerializeObject(response, new JsonSerializerSettings { Formatting = Formatting.Indented }),
                    cancellationToken);
            }
        }

        async System.Threading.Tasks.Task<Tuple<bool, string>> TryAuthenticateAsync(
            string username,
            string password,
            IUserDatabase userDatabase,
            PasswordHasher passwordHasher,
            System.Threading.CancellationToken cancellationToken)
        {
            var result = Tuple.Create(false, (string)null);

            // The username is lowercased before the query, so "Alice" is looked up as "alice".
            var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", username.ToLower()), cancellationToken);

            // SingleOrDefault throws if more than one user matches.
            var user = users.SingleOrDefault();
            // Evaluation stops at the first true condition, so the password hash is checked only
            // for an existing, unlocked user.
            if (user == null
                || user.LockSecret != null
                || !passwordHasher.VerifyHashedPassword(user.Password, password)
                || string.IsNullOrEmpty(user.Token))
            {
                return result;
            }

            // The stored token is encrypted. RopcgAuthenticationHandler encrypts the presented
            // token again for its lookup.
            string accessToken = KeyCipher.DecryptText(user.Token);

            result = Tuple.Create(true, accessToken);

            return result;
        }
    }
}
