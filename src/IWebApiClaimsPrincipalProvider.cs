/*
 * Adds Web API authentication hooks to the claims principal provider contract, so a plugin
 * provider can authenticate requests and attach challenges to responses.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Filters;
using TELVEVIO.InfoPlatform.Core.Plugin.Security;

namespace TELVEVIO.InfoPlatform.Web.Security
{
    public interface IWebApiClaimsPrincipalProvider : IClaimsPrincipalProvider
    {
        Task AuthenticateAsync(HttpAuthenticationContext context, CancellationToken cancellationToken);
        Task ChallengeAsync(HttpAuthenticationChallengeContext context, CancellationToken cancellationToken);
    }
}
