/*
 * Validates a submitted policy by gathering country, address, path and concurrency faults into one
 * failure. Only a fault-free policy is then checked against the current visitor, so nobody saves
 * rules that turn them away on the path they name. A policy that passes has its entries stamped
 * and its ChangedBy and ChangedAt set. It is then stored, and the new ChangedAt becomes the value
 * the next save must present.
 */
using System.Net;
using Misadex.Application.Results;
using Misadex.IpAccess;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace Misadex.Application.IpAccess.SaveIpAccessPolicy;

public sealed record SaveIpAccessPolicyInput(IpAccessPolicy Policy, string? Path);

/// <summary>Checks and stores the policy; refuses every fault at once, then a policy that would turn the visitor away on the path.</summary>
public sealed class SaveIpAccessPolicy(IpAccessStore store, IOptions<IpAccessOptions> options, IHttpContextAccessor http, TimeProvider time)
{
    public Task<Result<IpAccessPolicy>> ExecuteAsync(SaveIpAccessPolicyInput input, CancellationToken cancellationToken = default)
    {
        IpAccessPolicy policy = input.Policy;
        List<ResultError> errors =
        [
            .. policy.AllowedCountries.Where(code => IpCountries.Find(code) is null).Select(code => IpAccessErrors.Of(
                "NotACountry", nameof(policy.AllowedCountries), ("country", code), ("suggestion", IpCountries.SuggestionFor(code)?.Code))),
            .. IpAccessErrors.OfEntries(policy.AllowedAddresses, nameof(policy.AllowedAddresses), null),
        ];
        // A path missing from the configured Paths, compared case-insensitively, yields one
        // UnknownPath error, and its entries are not checked.
        foreach ((string path, List<IpEntry> entries) in policy.PathAddresses)
        {
            errors.AddRange(options.Value.Paths.Contains(path, StringComparer.OrdinalIgnoreCase)
                ? IpAccessErrors.OfEntries(entries, nameof(policy.PathAddresses), path)
                : [IpAccessErrors.Of("UnknownPath", null, ("path", path))]);
        }
        IpAccessPolicy stored = store.Policy;
        // The client must send back the ChangedAt it read; a mismatch means another save landed
        // since, and the error names who made it.
        if (stored.ChangedAt != policy.ChangedAt)
        {
            errors.Add(IpAccessErrors.Of("ChangedMeanwhile", null, ("changedBy", stored.ChangedBy)));
        }
        if (errors.Count > 0)
        {
            return Task.FromResult(Result<IpAccessPolicy>.Failure(errors));
        }

        IPAddress? address = Visitor.AddressOf(http.HttpContext);
        string? user = Visitor.UserOf(http.HttpContext);
        // The verdict uses the new policy, not the stored one, with "/" when no path is given.
        Verdict verdict = store.VerdictOf(policy, address, input.Path ?? "/", user);
        if (verdict != Verdict.Allowed)
        {
            // Without a known address the visitor cannot be matched, so the error differs.
            return Task.FromResult(Result<IpAccessPolicy>.Failure(address is null
                ? IpAccessErrors.Of("AddressUnknown", null, ("verdict", verdict))
                : IpAccessErrors.Of("WouldLockYouOut", null, ("verdict", verdict), ("address", address.ToString()))));
        }

        DateTime now = time.GetUtcNow().UtcDateTime;
        IpAccessErrors.Stamp(policy.AllowedAddresses.Concat(policy.PathAddresses.Values.SelectMany(entries => entries)), user, now);
        policy.ChangedBy = user;
        // The policy is changed in place, and the returned object carries the ChangedAt the next
        // save needs.
        policy.ChangedAt = now;
        store.Save(policy);
        return Task.FromResult(Result<IpAccessPolicy>.Success(policy));
    }
}
