using Misadex.Application.IpAccess.CheckIpListsNow;
using Misadex.Application.IpAccess.ListPersonAddresses;
using Misadex.Application.IpAccess.ReadAccessLog;
using Misadex.Application.IpAccess.ReadIpAccessPolicy;
using Misadex.Application.IpAccess.ReadIpLists;
using Misadex.Application.IpAccess.RemovePersonAddresses;
using Misadex.Application.IpAccess.SaveIpAccessPolicy;
using Misadex.Application.IpAccess.SavePersonAddresses;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Misadex.IpAccess;

public static class IpAccessServices
{
    /// <summary>Registers the guard: its options from the section <c>IpAccess</c>, its store, its use cases and
    /// the daily list check. The host adds <see cref="IpAccessGuard"/> as middleware.</summary>
    public static IServiceCollection AddMisadexIpAccess(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<IpAccessOptions>(configuration.GetSection("IpAccess"));
        services.TryAddSingleton(TimeProvider.System);
        services.AddHttpClient();
        services.AddHttpContextAccessor();
        services.AddSingleton<IpAccessStore>();
        services.AddSingleton<IpListChecks>();
        services.AddHostedService(provider => provider.GetRequiredService<IpListChecks>());
        return services
            .AddScoped<ReadIpAccessPolicy>()
            .AddScoped<SaveIpAccessPolicy>()
            .AddScoped<ListPersonAddresses>()
            .AddScoped<SavePersonAddresses>()
            .AddScoped<RemovePersonAddresses>()
            .AddScoped<ReadAccessLog>()
            .AddScoped<ReadIpLists>()
            .AddScoped<CheckIpListsNow>();
    }
}
