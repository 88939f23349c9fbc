/*
 * Carries no settings beyond the base scheme options for the bearer handler.
 */
using Microsoft.AspNetCore.Authentication;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgAuthenticationOptions : AuthenticationSchemeOptions
    {
    }
}
