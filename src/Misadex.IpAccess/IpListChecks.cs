using System.Globalization;
using System.Net;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;

namespace Misadex.IpAccess;

/// <summary>Looks for a new file of each list, at start-up and once a day while DownloadLists is on, and on demand.</summary>
public sealed class IpListChecks(IpAccessStore store, IOptions<IpAccessOptions> options, IHttpClientFactory http, TimeProvider time) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!options.Value.DownloadLists)
        {
            return;
        }
        using PeriodicTimer timer = new(TimeSpan.FromDays(1), time);
        do
        {
            await CheckAsync(stoppingToken);
        }
        while (await timer.WaitForNextTickAsync(stoppingToken));
    }

    /// <summary>Asks each list's source for a file newer than the one kept: a new file is loaded and kept,
    /// a 304 only marks the check, and a failure is noted while the old data stays.</summary>
    public async Task CheckAsync(CancellationToken cancellationToken)
    {
        using HttpClient client = http.CreateClient();
        foreach (IpListState list in store.Lists())
        {
            using HttpRequestMessage request = new(HttpMethod.Get, UrlOf(list.Kind));
            request.Headers.IfModifiedSince = list.LastModified;
            try
            {
                using HttpResponseMessage response = await client.SendAsync(request, cancellationToken);
                DateTime now = time.GetUtcNow().UtcDateTime;
                if (response.StatusCode != HttpStatusCode.NotModified)
                {
                    response.EnsureSuccessStatusCode();
                    byte[] file = await response.Content.ReadAsByteArrayAsync(cancellationToken);
                    IpRanges ranges = IpRanges.Parse(list.Kind, file);
                    store.Keep(list.Kind, file, ranges);
                    list.LastModified = response.Content.Headers.LastModified;
                    list.Version = (list.LastModified ?? now).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    list.Count = ranges.Count;
                    list.DownloadedAt = now;
                    list.LastError = "";
                }
                list.CheckedAt = now;
            }
            catch (Exception exception) when (exception is HttpRequestException or FormatException or InvalidDataException or InvalidOperationException or TaskCanceledException)
            {
                list.LastError = exception.Message;
            }
        }
        store.Checked();
    }

    private string UrlOf(IpListKind kind) => kind switch
    {
        IpListKind.Country => options.Value.CountryListUrl,
        IpListKind.DataCentre => options.Value.DataCentreListUrl,
        IpListKind.Tor => options.Value.TorListUrl,
        _ => options.Value.PrivateRelayListUrl,
    };
}
