/*
 * Holds the path at which RopcgMiddleware serves tokens. Each request path is compared with it
 * ordinally, so it must match exactly, including case.
 */
using Oblatix.ManicTime.Server.Links;
using Oblatix.ManicTime.Server.Resources.V3;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg
{
    public class RopcgOptions
    {
        public string TokenPath { get; set; }
    }
}
