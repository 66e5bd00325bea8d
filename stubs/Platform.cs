// Stand-in for the platform core that hosts this library: only what the library calls.
using System;
using System.Security.Principal;

namespace TELVEVIO.InfoPlatform.Core.Plugin.Security
{
    public interface IClaimsPrincipalProvider
    {
    }
}

namespace TELVEVIO.InfoPlatform.Core.Plugin
{
    public class PluginGlobals
    {
        public static readonly PluginGlobals Provider = new PluginGlobals();

        public Security.IClaimsPrincipalProvider ClaimsPrincipalProvider { get; set; }
    }
}

namespace TELVEVIO.InfoPlatform.Core
{
    public class SecurityContextProvider
    {
        [ThreadStatic]
        private static IPrincipal current;

        public IPrincipal Current
        {
            get { return current; }
            set { current = value; }
        }

        public void Clear()
        {
            current = null;
        }
    }

    public class Globals
    {
        public static readonly Globals Provider = new Globals();

        public SecurityContextProvider SecurityContextProvider { get; } = new SecurityContextProvider();
    }
}
