using System.Diagnostics;
using Microsoft.AspNetCore.Http;

namespace Leader.Services;

/// <summary>
/// Logs each request: method, path, status code and the time it took.
/// </summary>
public class RequestLogMiddleware(ILogger<RequestLogMiddleware> logger) : IMiddleware
{
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        var watch = Stopwatch.StartNew();
        try
        {
            await next(context);
        }
        finally
        {
            logger.LogInformation("{Method} {Path} {StatusCode} {Elapsed}ms", context.Request.Method,
                context.Request.Path + context.Request.QueryString, context.Response.StatusCode, watch.ElapsedMilliseconds);
        }
    }
}
