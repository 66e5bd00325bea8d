/*
 * Drives IpAuthenticationFilter through an in-memory Web API server, with the test class itself
 * acting as the Web API principal provider. Send installs a provider and seeds the security
 * context with an "earlier" principal. Each test can then tell whether the filter cleared the
 * context before authenticating, and which principal the action finally sees.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using TELVEVIO.InfoPlatform.Core;
using TELVEVIO.InfoPlatform.Core.Plugin;
using TELVEVIO.InfoPlatform.Core.Plugin.Security;
using Xunit;

namespace TELVEVIO.InfoPlatform.Web.Security.Tests
{
    /// <summary>
    /// Together with the global registration in Send, this attaches the filter twice. The first
    /// test still expects authentication to run once.
    /// </summary>
    [IpAuthenticationFilter]
    public class UserController : ApiController
    {
        /// <summary>
        /// Returns the current name, which the JSON formatter writes as a quoted string. With no
        /// principal it returns null, which is written as null.
        /// </summary>
        public string Get() { return Globals.Provider.SecurityContextProvider.Current?.Identity.Name; }
    }

    public class PlainProvider : IClaimsPrincipalProvider { }

    public class IpAuthenticationFilterTests : IWebApiClaimsPrincipalProvider
    {
        /// <summary>
        /// Counts authentications that start with an empty security context. xUnit builds a new
        /// instance per test, so each test starts at zero.
        /// </summary>
        private int clearedAuthentications;

        public Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            if (Globals.Provider.SecurityContextProvider.Current == null)
                clearedAuthentications++;
            // GenericIdentity rejects a null name, so a missing credential becomes an empty name.
            context.Principal = new GenericPrincipal(new GenericIdentity(context.Request.Headers.Authorization.Parameter ?? ""), null);
            Globals.Provider.SecurityContextProvider.Current = context.Principal;
            return Task.CompletedTask;
        }

        public Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            // Only a request without a credential, as in the second test, gets a 401 with a Basic
            // challenge.
            if (context.Request.Headers.Authorization.Parameter == null)
                context.Result = new UnauthorizedResult(new[] { new AuthenticationHeaderValue("Basic") }, context.Request);
            return Task.CompletedTask;
        }

        private static Task<HttpResponseMessage> Send(IClaimsPrincipalProvider provider, string user)
        {
            PluginGlobals.Provider.ClaimsPrincipalProvider = provider;
            // The filter must clear this principal before authentication: AuthenticateAsync counts
            // only calls that find Current null.
            Globals.Provider.SecurityContextProvider.Current = new GenericPrincipal(new GenericIdentity("earlier"), null);
            var config = new HttpConfiguration();
            config.Filters.Add(new IpAuthenticationFilter());
            config.Routes.MapHttpRoute("default", "{controller}");
            var client = new HttpClient(new HttpServer(config));
            // A null user gives a Basic header with no parameter.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", user);
            return client.GetAsync("http://localhost/user");
        }

        [Fact]
        public async Task AuthenticateRunsOnceOnClearedContextAndKeepsUserForAction()
        {
            var response = await Send(this, "alice");
            Assert.Equal("\"alice\"", await response.Content.ReadAsStringAsync());
            Assert.Equal(1, clearedAuthentications);
        }

        [Fact]
        public async Task ChallengeReachesResponse()
        {
            var response = await Send(this, null);
            Assert.Equal("Basic", response.Headers.WwwAuthenticate.ToString());
        }

        [Fact]
        public async Task WithoutWebApiProviderCallIsAnonymousOnClearedContext()
        {
            // PlainProvider lacks the Web API interface. The test expects the earlier principal to
            // be cleared anyway, so the action returns JSON null.
            var response = await Send(new PlainProvider(), null);
            Assert.Equal("null", await response.Content.ReadAsStringAsync());
        }
    }
}
