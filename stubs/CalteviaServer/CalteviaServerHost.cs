// Stand-in for the company's OpenID Connect sign-in service (and the host that also serves the
// consumer API stand-in): signs the seeded consumer in without a form, tokens kept in memory.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace CalteviaServer
{
    /// <summary>
    /// Builds the stand-in server on the Authority address of Appsettings.json: the sign-in routes
    /// here, the consumer API in ConsumerApi. Each Build starts from fresh data and no tokens.
    /// </summary>
    public static class CalteviaServerHost
    {
        /// <summary>
        /// args may carry --token-lifetime SECONDS (else CALTEVIA_TOKEN_LIFETIME, else 3600).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            ConfigurationModel settings;
            using (var reader = new StreamReader(typeof(CloudDataStore).Assembly.GetManifestResourceStream("Caltevia.ConsumerApi.Appsettings.json")))
            {
                settings = JsonConvert.DeserializeObject<ConfigurationModel>(reader.ReadToEnd());
            }

            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(settings.Authority);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var lifetime = int.Parse(builder.Configuration["token-lifetime"] ?? Environment.GetEnvironmentVariable("CALTEVIA_TOKEN_LIFETIME") ?? "3600");

            var signIn = new SignInService(settings, lifetime);
            var api = new ConsumerApi(signIn, Path.Combine(AppContext.BaseDirectory, "CalteviaData.json"));
            builder.Services.AddSingleton(api);
            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await next();
                Console.WriteLine($"{context.Request.Method} {context.Request.Path} {context.Response.StatusCode}");
            });
            signIn.Map(app);
            api.Map(app);
            Console.WriteLine($"Caltevia server stand-in on {settings.Authority}, access tokens live {lifetime} s");
            return app;
        }
    }

    /// <summary>
    /// The sign-in service: discovery, keys, PKCE code flow, refresh, user info, end session and
    /// the change-password/change-email pages.
    /// </summary>
    public class SignInService
    {
        record Code(string Subject, string RedirectUri, string Challenge, string Nonce, DateTime Expires);
        record Grant(string Subject, DateTime Expires);

        readonly ConfigurationModel settings;
        readonly int lifetime;
        readonly RSA key = RSA.Create(2048);
        readonly string keyId = Guid.NewGuid().ToString("N");
        readonly ConcurrentDictionary<string, Code> codes = new ConcurrentDictionary<string, Code>();
        readonly ConcurrentDictionary<string, Grant> accessTokens = new ConcurrentDictionary<string, Grant>();
        readonly ConcurrentDictionary<string, string> refreshTokens = new ConcurrentDictionary<string, string>();

        public SignInService(ConfigurationModel settings, int lifetime)
        {
            this.settings = settings;
            this.lifetime = lifetime;
        }

        /// <summary>
        /// The one consumer that the sign-in service signs in, set from the data file.
        /// </summary>
        public string Subject { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// The subject of a live access token, or null.
        /// </summary>
        public string SubjectOf(string accessToken)
        {
            if (accessToken != null && accessTokens.TryGetValue(accessToken, out var grant))
            {
                if (grant.Expires > DateTime.UtcNow)
                {
                    return grant.Subject;
                }
                accessTokens.TryRemove(accessToken, out _);
            }
            return null;
        }

        /// <summary>
        /// The subject of the request's bearer token, or null.
        /// </summary>
        public string SubjectOf(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") ? SubjectOf(header.Substring(7)) : null;
        }

        public void Map(WebApplication app)
        {
            var authority = settings.Authority;
            string PathOf(string url) => new Uri(url).AbsolutePath;
            var redirectUris = new[] { settings.RedirectUri, settings.AndroidRedirectUri };
            var logoutUris = new[] { settings.PostLogoutRedirectUri, settings.AndroidPostLogoutRedirectUri };

            app.MapGet("/.well-known/openid-configuration", () => Json(new
            {
                issuer = authority,
                jwks_uri = authority + "/.well-known/openid-configuration/jwks",
                authorization_endpoint = authority + "/connect/authorize",
                token_endpoint = authority + "/connect/token",
                userinfo_endpoint = authority + "/connect/userinfo",
                end_session_endpoint = settings.EndSessionUrl,
                scopes_supported = settings.Scope.Split(' '),
                response_types_supported = new[] { "code" },
                grant_types_supported = new[] { "authorization_code", "refresh_token" },
                subject_types_supported = new[] { "public" },
                id_token_signing_alg_values_supported = new[] { "RS256" },
                code_challenge_methods_supported = new[] { "S256" },
                token_endpoint_auth_methods_supported = new[] { "client_secret_post", "client_secret_basic" },
            }));

            app.MapGet("/.well-known/openid-configuration/jwks", () =>
            {
                var p = key.ExportParameters(false);
                return Json(new { keys = new[] { new { kty = "RSA", use = "sig", alg = "RS256", kid = keyId, n = WebEncoders.Base64UrlEncode(p.Modulus), e = WebEncoders.Base64UrlEncode(p.Exponent) } } });
            });

            app.MapGet("/connect/authorize", (HttpContext context) =>
            {
                var q = context.Request.Query;
                // Unlike RFC 7636, which also defines the "plain" method, this stub accepts only
                // S256 with a non-empty code_challenge. It does not check scope, prompt or any
                // other parameter, and it never shows a login form: it always issues the code for
                // the one Subject. Also, where the redirect_uri is registered but another
                // parameter is bad, RFC 6749 sends the error back to the client by redirecting
                // with an error parameter, whereas this stub answers 400 with plain text.
                if (q["client_id"] != settings.ClientId || !redirectUris.Contains((string)q["redirect_uri"]) || q["response_type"] != "code"
                    || q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(q["code_challenge"]))
                {
                    return Results.BadRequest("invalid authorize request");
                }
                var code = NewToken();
                codes[code] = new Code(Subject, q["redirect_uri"], q["code_challenge"], q["nonce"], DateTime.UtcNow.AddMinutes(5));
                return Results.Redirect(QueryHelpers.AddQueryString(q["redirect_uri"], new[]
                {
                    new System.Collections.Generic.KeyValuePair<string, string>("code", code),
                    new System.Collections.Generic.KeyValuePair<string, string>("state", q["state"]),
                }));
            });

            app.MapPost("/connect/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                string clientId = form["client_id"], secret = form["client_secret"];
                var basic = request.Headers.Authorization.ToString();
                if (basic.StartsWith("Basic "))
                {
                    // Unlike RFC 6749, which answers bad client credentials with invalid_client,
                    // this stub throws here on a Basic header that is not valid Base64 or that has
                    // no colon. The request then ends in a server error rather than a 401. The
                    // halves are unescaped with Uri.UnescapeDataString, which leaves '+' as it is,
                    // whereas the form encoding that RFC 6749 prescribes for these credentials
                    // decodes '+' as a space.
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6))).Split(':', 2);
                    clientId = Uri.UnescapeDataString(pair[0]);
                    secret = Uri.UnescapeDataString(pair[1]);
                }
                if (clientId != settings.ClientId || secret != settings.ClientSecret)
                {
                    // RFC 6749 requires a WWW-Authenticate header on this 401 when the client sent
                    // a Basic Authorization header. This stub sends only the JSON body.
                    return Results.Json(new { error = "invalid_client" }, statusCode: 401);
                }

                if (form["grant_type"] == "authorization_code")
                {
                    if (!codes.TryRemove((string)form["code"] ?? "", out var code) || code.Expires < DateTime.UtcNow || code.RedirectUri != form["redirect_uri"]
                        || WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes((string)form["code_verifier"] ?? ""))) != code.Challenge)
                    {
                        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                    }
                    return Issue(code.Subject, code.Nonce);
                }
                if (form["grant_type"] == "refresh_token")
                {
                    if (!refreshTokens.TryRemove((string)form["refresh_token"] ?? "", out var subject))
                    {
                        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                    }
                    return Issue(subject, null);
                }
                return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
            });

            app.MapGet("/connect/userinfo", (HttpContext context) =>
            {
                var subject = SubjectOf(context);
                // Results.Unauthorized gives a bare 401, without the WWW-Authenticate Bearer
                // header that RFC 6750 says a resource server should add when the token is missing
                // or invalid.
                return subject == null ? Results.Unauthorized() : Json(new { sub = subject, name = Name, email = Email });
            });

            // Ends the consumer's session: its refresh tokens and codes are revoked, so no new
            // access token can be had. Issued access tokens run to their expiry, as self-contained
            // tokens do, which lets the app deregister its push token right after signing out.
            app.MapGet(PathOf(settings.EndSessionUrl), (HttpContext context) =>
            {
                var q = context.Request.Query;
                var subject = SubjectOfIdToken(q["id_token_hint"]);
                if (subject != null)
                {
                    foreach (var pair in refreshTokens.Where(p => p.Value == subject))
                    {
                        refreshTokens.TryRemove(pair.Key, out _);
                    }
                    foreach (var pair in codes.Where(p => p.Value.Subject == subject))
                    {
                        codes.TryRemove(pair.Key, out _);
                    }
                }
                string target = q["post_logout_redirect_uri"];
                if (!logoutUris.Contains(target))
                {
                    return Results.Content("<html><body>You are signed out.</body></html>", "text/html");
                }
                return Results.Redirect(string.IsNullOrEmpty(q["state"]) ? target : QueryHelpers.AddQueryString(target, "state", q["state"]));
            });

            app.MapGet(PathOf(settings.ChangePasswordUrl), (HttpContext context) => AccountPage(context, "changepassword"));
            app.MapGet(PathOf(settings.ChangeEmailUrl), (HttpContext context) => AccountPage(context, "changeemail"));
        }

        /// <summary>
        /// Changing the password or email needs a live access token; the outcome goes back on the
        /// return URL.
        /// </summary>
        IResult AccountPage(HttpContext context, string action)
        {
            var q = context.Request.Query;
            if (string.IsNullOrEmpty(q["return_url"]))
            {
                return Results.BadRequest("return_url is required");
            }
            var success = SubjectOf(q["access_token"]) != null;
            return Results.Redirect(QueryHelpers.AddQueryString(QueryHelpers.AddQueryString(q["return_url"], "user_action", action), "is_success", success ? "true" : "false"));
        }

        IResult Issue(string subject, string nonce)
        {
            var accessToken = NewToken();
            var refreshToken = NewToken();
            accessTokens[accessToken] = new Grant(subject, DateTime.UtcNow.AddSeconds(lifetime));
            refreshTokens[refreshToken] = subject;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new System.Collections.Generic.Dictionary<string, object>
            {
                ["iss"] = settings.Authority,
                ["aud"] = settings.ClientId,
                ["sub"] = subject,
                ["iat"] = now,
                ["nbf"] = now,
                ["exp"] = now + lifetime,
                ["at_hash"] = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(accessToken)), 0, 16),
            };
            if (nonce != null)
            {
                claims["nonce"] = nonce;
            }
            return Json(new
            {
                access_token = accessToken,
                token_type = "Bearer",
                expires_in = lifetime,
                refresh_token = refreshToken,
                id_token = Jwt(claims),
                scope = settings.Scope,
            });
        }

        string Jwt(object claims)
        {
            var header = Encode(JsonConvert.SerializeObject(new { alg = "RS256", kid = keyId, typ = "JWT" }));
            var content = header + "." + Encode(JsonConvert.SerializeObject(claims));
            return content + "." + WebEncoders.Base64UrlEncode(key.SignData(Encoding.ASCII.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// The subject of an id_token that this service signed, or null.
        /// </summary>
        string SubjectOfIdToken(string idToken)
        {
            var parts = (idToken ?? "").Split('.');
            if (parts.Length != 3 || !key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), WebEncoders.Base64UrlDecode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return null;
            }
            return (string)Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(parts[1])))["sub"];
        }

        static string Encode(string json) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(json));

        static string NewToken() => WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));

        public static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");
    }
}
