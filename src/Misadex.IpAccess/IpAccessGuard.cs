using System.Net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Misadex.IpAccess;

/// <summary>Gives every request its verdict; turns away what is not allowed with 403 and its reason, and
/// records it; counts the requests from private relay addresses. The host adds it after forwarded headers.</summary>
public sealed class IpAccessGuard(RequestDelegate next, IpAccessStore store, IOptions<IpAccessOptions> options, TimeProvider time)
{
    public async Task InvokeAsync(HttpContext context)
    {
        IPAddress? address = Visitor.AddressOf(context);
        DateTime now = time.GetUtcNow().UtcDateTime;
        if (address is not null)
        {
            store.CountPrivateRelay(address, now);
        }

        string path = context.Request.Path.Value is { Length: > 0 } value ? value : "/";
        string? user = Visitor.UserOf(context);
        Verdict verdict = store.VerdictOf(store.Policy, address, path, user);
        if (verdict == Verdict.Allowed)
        {
            await next(context);
            return;
        }

        string country = address is null ? "" : store.Find(IpListKind.Country, address) ?? "";
        store.Record(new BlockedRequest(now, $"{address}", verdict.ToString(), country, path, user ?? ""));
        context.Response.StatusCode = StatusCodes.Status403Forbidden;
        await context.Response.WriteAsync(IpAccessText.Describe(verdict, options.Value.ApplicationName));
    }
}

/// <summary>Who is asking: the client address (IPv4 unmapped) and the signed-in user's name.</summary>
internal static class Visitor
{
    public static IPAddress? AddressOf(HttpContext? context)
        => context?.Connection.RemoteIpAddress is { } address && address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : context?.Connection.RemoteIpAddress;

    public static string? UserOf(HttpContext? context) => context?.User.Identity?.Name;
}
