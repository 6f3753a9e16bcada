/*
 * Registers a service's typed HttpClient so that its timeouts come from the standard resilience
 * pipeline rather than from HttpClient itself.
 */
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Common.Helpers;

public static class ServiceCollectionHttpExtensions
{
    /// <summary>
    /// Registers a typed HttpClient for the service, with a timeout per request and retries of
    /// transient failures.
    /// </summary>
    public static IHttpClientBuilder AddConfiguredHttpClient<TInterface, TImplementation>(this IServiceCollection services)
        where TInterface : class
        where TImplementation : class, TInterface
    {
        var builder = services.AddHttpClient<TInterface, TImplementation>(client =>
        {
            // HttpClient's own timeout is switched off so that it cannot cut requests short. The
            // pipeline's 30-second attempt limit and 30-minute total limit decide instead.
            client.Timeout = Timeout.InfiniteTimeSpan;
            client.DefaultRequestHeaders.UserAgent.ParseAdd("evlarel-launcher");
        });
        builder.AddStandardResilienceHandler(options =>
        {
            options.AttemptTimeout.Timeout = TimeSpan.FromSeconds(30);
            options.TotalRequestTimeout.Timeout = TimeSpan.FromMinutes(30);
            // One minute is twice the 30-second attempt timeout, which is the smallest sampling
            // window the standard handler's options validation accepts.
            options.CircuitBreaker.SamplingDuration = TimeSpan.FromMinutes(1);
        });
        return builder;
    }
}
