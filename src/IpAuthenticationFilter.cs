/*
 * A Web API authentication filter that hands the work to the plugin's registered claims principal
 * provider, but only when that provider implements the Web API interface. Authentication first
 * clears the global security context, then lets the provider authenticate. Challenges pass through
 * in the same way. With no such provider, this filter sets no principal.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using TELVEVIO.InfoPlatform.Core.Plugin;
using TELVEVIO.InfoPlatform.Core.Plugin.Security;

namespace TELVEVIO.InfoPlatform.Web.Security
{
    public sealed class IpAuthenticationFilter : Attribute, IAuthenticationFilter
    {
        private IWebApiClaimsPrincipalProvider GetProvider()
        {
            // The 'as' cast yields null when the registered provider lacks the Web API methods.
            return PluginGlobals.Provider.ClaimsPrincipalProvider as IWebApiClaimsPrincipalProvider;
        }

        public async Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken)
        {
            // Clearing happens before the provider check, so the context is reset even when no
            // provider is registered.
            TELVEVIO.InfoPlatform.Core.Globals.Provider.SecurityContextProvider.Clear();

            IWebApiClaimsPrincipalProvider provider = GetProvider();
            if (provider != null)
            {
                await provider.AuthenticateAsync(context, cancellationToken);
            }
        }

        public async Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken)
        {
            IWebApiClaimsPrincipalProvider provider = GetProvider();
            if (provider != null)
            {
                await provider.ChallengeAsync(context, cancellationToken);
            }
        }

        public bool AllowMultiple
        {
            get { return false; }
        }
    }
}
