/*
 * Lets the rest of the pipeline run first. It then replaces the body of an unstarted 401 response
 * whose WWW-Authenticate is exactly "Bearer" with a V3HomeResource that links to the token
 * endpoint. The body is written by MVC's Newtonsoft JSON formatter, with the content type chosen
 * from the request's Accept or Content-Type header.
 */
using System;
using System.Linq;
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
    public class RopcgResponseMiddleware
    {
        readonly RequestDelegate _next;

        public RopcgResponseMiddleware(RequestDelegate next)
        {
            _next = next;
        }


        public async System.Threading.Tasks.Task Invoke(
            HttpContext context,
            IUris uris,
            IOptions<MvcOptions> options,
            IHttpResponseStreamWriterFactory writerFactory)
        {
            await _next(context);

            // The header must equal the single value "Bearer". Two appended values, or a value
            // with parameters, do not match.
            if (context.Response.Headers[Microsoft.Net.Http.Headers.HeaderNames.WWWAuthenticate] == RopcgContants.TokenTypes.Bearer)
            {
                // Once the body has started, the status and headers can no longer change, so those
                // responses are left alone.
                if (context.Response?.StatusCode == StatusCodes.Status401Unauthorized && !context.Response.HasStarted)
                {
                    V3HomeResource resource = new V3HomeResource();
                    resource.Links = new[]
                    {
                        V3Link.Create("manictime/token", uris.Token())
                    };

                    // First() throws if no NewtonsoftJsonOutputFormatter is registered in
                    // MvcOptions.
                    var outputFormatter = options.Value.OutputFormatters.OfType<NewtonsoftJsonOutputFormatter>().First();
                    var writeContext = new OutputFormatterWriteContext(
                        context.Response.HttpContext,
                        writerFactory.CreateWriter,
                        typeof(V3HomeResource),
                        resource);

                    // Accept is used if present, otherwise Content-Type, otherwise an empty
                    // string. For example, "application/json, text/plain" splits into
                    // "application/json" and "text/plain". Entries with parameters such as
                    // ";q=0.9" keep them and so will not match.
                    string raw = context.Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Accept].FirstOrDefault()
                        ?? context.Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.ContentType].FirstOrDefault()
                        ?? "";
                    var mediaTypes = raw.Split(',').Select(a => a.Trim());

                    // The comparison ignores case and needs exactly one supported type to match.
                    var value = outputFormatter.SupportedMediaTypes.SingleOrDefault(a =>
                    {
                        return mediaTypes.Any(c => c.Equals(a, StringComparison.OrdinalIgnoreCase));
                    });

                    // With no match, writeContext.ContentType stays unset.
                    if (value != null)
                    {
                        writeContext.ContentType = new StringSegment(value);
                    }

                    await outputFormatter.WriteAsync(writeContext);
                }
            }
        }
    }
}
