/*
 * Checks both requested sizes against what the store keeps and reports every out-of-range value
 * together. Only when both are in range does it read the blocked requests and the relay days from
 * the store. Both results are returned in one output.
 */
using Misadex.Application.Results;
using Misadex.IpAccess;

namespace Misadex.Application.IpAccess.ReadAccessLog;

public sealed record ReadAccessLogInput(int Limit, int PrivateRelayDays);

public sealed record ReadAccessLogOutput(IReadOnlyList<BlockedRequest> Blocked, IReadOnlyList<PrivateRelayDay> PrivateRelayDays);

/// <summary>The newest turned-away requests, and the private relay requests of the last days, newest first.</summary>
public sealed class ReadAccessLog(IpAccessStore store, TimeProvider time)
{
    public Task<Result<ReadAccessLogOutput>> ExecuteAsync(ReadAccessLogInput input, CancellationToken cancellationToken = default)
    {
        List<ResultError> errors = [.. OutOfRange(input.Limit, IpAccessStore.KeptRequests), .. OutOfRange(input.PrivateRelayDays, IpAccessStore.KeptRelayDays)];
        if (errors.Count > 0)
        {
            return Task.FromResult(Result<ReadAccessLogOutput>.Failure(errors));
        }
        // The window includes today: with PrivateRelayDays 1, since is today's date, and with 7 it
        // is six days back.
        string since = time.GetUtcNow().UtcDateTime.AddDays(1 - input.PrivateRelayDays).ToString("yyyy-MM-dd");
        return Task.FromResult(Result<ReadAccessLogOutput>.Success(new(store.Blocked(input.Limit), store.PrivateRelayDays(since))));
    }

    /// <summary>
    /// The valid range is 1 to max inclusive, so zero and negative values fail here.
    /// </summary>
    private static IEnumerable<ResultError> OutOfRange(int value, int max)
        => value is >= 1 && value <= max ? [] : [IpAccessErrors.Of("OutOfRange", null, ("value", value), ("min", 1), ("max", max))];
}
