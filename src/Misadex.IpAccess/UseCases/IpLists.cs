/*
 * Two use cases for the downloaded lists. One reads their state and whether downloading is on; the
 * other checks every list at once and returns the state afterwards.
 */
using Misadex.Application.Results;
using Misadex.IpAccess;
using Microsoft.Extensions.Options;

namespace Misadex.Application.IpAccess.ReadIpLists
{
    public sealed record ReadIpListsOutput(IReadOnlyList<IpListState> Lists, bool DownloadsLists);

    public sealed class ReadIpLists(IpAccessStore store, IOptions<IpAccessOptions> options)
    {
        public Task<Result<ReadIpListsOutput>> ExecuteAsync(CancellationToken cancellationToken = default)
            => Task.FromResult(Result<ReadIpListsOutput>.Success(new(store.Lists(), options.Value.DownloadLists)));
    }
}

namespace Misadex.Application.IpAccess.CheckIpListsNow
{
    public sealed record CheckIpListsNowOutput(IReadOnlyList<IpListState> Lists);

    public sealed class CheckIpListsNow(IpAccessStore store, IpListChecks checks, IOptions<IpAccessOptions> options)
    {
        public async Task<Result<CheckIpListsNowOutput>> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            if (!options.Value.DownloadLists)
            {
                return Result<CheckIpListsNowOutput>.Failure(IpAccessErrors.Of("ListsNotDownloaded", null));
            }
            // A failure of a single list does not fail the result; CheckAsync notes it in that
            // list's LastError.
            await checks.CheckAsync(cancellationToken);
            // Read again after the check, so the output shows the new counts, versions and errors.
            return Result<CheckIpListsNowOutput>.Success(new(store.Lists()));
        }
    }
}
