// Stand-in for Misadex's application core: where failure texts come from.
using Misadex.Application.Failures;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Application.Failures
{
    /// <summary>Says a failure in words; null when it does not know the failure.</summary>
    public interface IFailureTextFallback
    {
        string? TextFor(Results.ResultError error);
    }
}

namespace Misadex.Application
{
    public static class FailureTexts
    {
        /// <summary>Adds a source of failure texts, asked after those registered before it.</summary>
        public static IServiceCollection AddFailureTextFallback<T>(this IServiceCollection services)
            where T : class, IFailureTextFallback
            => services.AddScoped<IFailureTextFallback, T>();
    }
}
