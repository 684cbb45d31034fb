using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Misadex.IpAccess;

public static class IpAccessServices
{
    /// <summary>Registers the guard: its options from the section <c>IpAccess</c>, its store, its use cases
    /// (the classes of Misadex.Application.IpAccess with an ExecuteAsync) and the daily list check.
    /// The host adds <see cref="IpAccessGuard"/> as middleware.</summary>
    public static IServiceCollection AddMisadexIpAccess(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<IpAccessOptions>(configuration.GetSection("IpAccess"));
        services.TryAddSingleton(TimeProvider.System);
        services.AddHttpClient();
        services.AddHttpContextAccessor();
        services.AddSingleton<IpAccessStore>();
        services.AddSingleton<IpListChecks>();
        services.AddHostedService(provider => provider.GetRequiredService<IpListChecks>());
        foreach (Type useCase in typeof(IpAccessServices).Assembly.GetExportedTypes()
            .Where(type => type.Namespace!.StartsWith("Misadex.Application.IpAccess.") && type.GetMethod("ExecuteAsync") is not null))
        {
            services.AddScoped(useCase);
        }
        return services;
    }
}
