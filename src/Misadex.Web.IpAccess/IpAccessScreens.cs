using Misadex.Application;

using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.IpAccess;

/// <summary>Registers the failure texts of the IP access screens.</summary>
public static class IpAccessScreens {
    /// <summary>Registers them as a fallback; call in the host after the failure-text sources.</summary>
    public static IServiceCollection AddMisadexIpAccessScreens(this IServiceCollection services) {
        // Fails fast on a null collection before any fallback is registered.
        ArgumentNullException.ThrowIfNull(services);
        return services.AddFailureTextFallback<IpAccessFailureWords>();
    }
}
