/*
 * Action filter that checks the configured "ApiKey" setting against each request before a
 * controller action runs, and stops with a 401 content result when the check fails. An
 * event-stream request may carry the key as a query parameter instead of a header. The header
 * check runs only when that query path does not match. Setting context.Result and returning
 * without calling next keeps the action from executing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace iIDservice.ApiKey
{
    [AttributeUsage(validOn: AttributeTargets.Class)]
    public class ApiKeyAttribute : Attribute, IAsyncActionFilter
    {
        private const string APIKEYNAME = "ApiKey";

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var configuration = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>();
            var apiKey = configuration.GetValue<string>(APIKEYNAME);
            bool hasEventSourceApiKey = false;
            // The query-string path applies only when the first Accept value equals
            // "text/event-stream" exactly, and a configured empty or missing key never matches
            // there.
            if (context.HttpContext.Request.Headers.TryGetValue("Accept", out var acceptHeaderValue))
            {
                var firstValue = acceptHeaderValue.FirstOrDefault();
                if (firstValue.Equals("text/event-stream"))
                {
                    if (!string.IsNullOrEmpty(apiKey)
                        && context.HttpContext.Request.Query.TryGetValue(APIKEYNAME, out var queryApiKey)
                        && string.Equals(apiKey, (string)queryApiKey, StringComparison.Ordinal))
                    {
                        hasEventSourceApiKey = true;
                    }
                }
            }

           

            if (!hasEventSourceApiKey)
            {
                if (!context.HttpContext.Request.Headers.TryGetValue(APIKEYNAME, out var extractedApiKey))
                {
                    context.Result = new ContentResult()
                    {
                        StatusCode = 401,
                        Content = "Api Key was not provided"
                    };
                    return;
                }
                // Header values are compared with the default string Equals, which is ordinal and
                // case-sensitive, so "abc" and "ABC" do not match.
                if (!apiKey.Equals((string)extractedApiKey))
                {
                    context.Result = new ContentResult()
                    {
                        StatusCode = 401,
                        Content = "Unauthorized client"
                    };
                    return;
                }
            }

            await next();
        }
    }
}
