/*
 * Pipeline middleware applying the same key check to every path under "/api/iidservice" and
 * passing all other paths straight on. Matching event-stream requests may carry the key in the
 * query string; otherwise the "ApiKey" header must be present and equal the configured value. On
 * failure it writes a 401 with a plain-text message and returns without invoking the next
 * delegate, so later middleware and controllers never see the request.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace iIDservice.ApiKey
{
    public class ApiKeyMiddleware
    {
        private readonly RequestDelegate _next;

        private const string APIKEYNAME = "ApiKey";

        public ApiKeyMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // StartsWithSegments matches whole segments, so "/api/iidservice/doc" is checked but
            // "/api/iidservicex" is not.
            if (context.Request.Path.StartsWithSegments("/api/iidservice"))
            {
                var configuration = context.RequestServices.GetRequiredService<IConfiguration>();
                var apiKey = configuration.GetValue<string>(APIKEYNAME);
                var hasEventsSourceApiKey = false;

                if (context.Request.Headers.TryGetValue("Accept", out var acceptHeaderValue))
                {
                    var firstValue = acceptHeaderValue.FirstOrDefault();
                    if (firstValue.Equals("text/event-stream"))
                    {
                        if (!string.IsNullOrEmpty(apiKey)
                            && context.Request.Query.TryGetValue(APIKEYNAME, out var queryApiKey)
                            && string.Equals(apiKey, (string)queryApiKey, System.StringComparison.Ordinal))
                        {
                            hasEventsSourceApiKey = true;
                        }
                    }
                }

                if (!hasEventsSourceApiKey)
                {
                    if (!context.Request.Headers.TryGetValue(APIKEYNAME, out var extractedApiKey))
                    {
                        context.Response.StatusCode = 401;
                        await context.Response.WriteAsync("Api Key was not provided.");
                        return;
                    }

                    if (!apiKey.Equals((string)extractedApiKey))
                    {
                        context.Response.StatusCode = 401;
                        await context.Response.WriteAsync("Unauthorized client.");
                        return;
                    }
                }
            }
           
            // Reached for paths outside the prefix, for a matching query key or for a matching
            // header.
            await _next(context);
        }
    }
}
