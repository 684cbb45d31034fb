using System.Net;
using Misadex.Application.Results;
using Misadex.IpAccess;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Misadex.Application.IpAccess.ReadIpAccessPolicy;

public sealed record ReadIpAccessPolicyInput(string? Path);

/// <summary>The visitor's address, its country, and the verdict on the path read for.</summary>
public sealed record YourAccess(IPAddress? Address, string? Country, Verdict Verdict);

public sealed record ReadIpAccessPolicyOutput(IpAccessPolicy Policy, IReadOnlyList<string> StoredPaths, YourAccess You);

/// <summary>Reads the policy, the parts of the site with their own lists, and how the policy treats the visitor.</summary>
public sealed class ReadIpAccessPolicy(IpAccessStore store, IOptions<IpAccessOptions> options, IHttpContextAccessor http)
{
    public Task<Result<ReadIpAccessPolicyOutput>> ExecuteAsync(ReadIpAccessPolicyInput input, CancellationToken cancellationToken = default)
    {
        IPAddress? address = Visitor.AddressOf(http.HttpContext);
        IpAccessPolicy policy = store.Policy;
        YourAccess you = new(
            address,
            address is null ? null : store.Find(IpListKind.Country, address),
            store.VerdictOf(policy, address, input.Path ?? "/", Visitor.UserOf(http.HttpContext)));
        return Task.FromResult(Result<ReadIpAccessPolicyOutput>.Success(new(policy, options.Value.Paths, you)));
    }
}
