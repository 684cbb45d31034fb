/*
 * Runs the manual list check against a local file server that serves the sample lists. The first
 * check loads every list, and a second check leaves the stored downloads as they were. After the
 * server stops, each list records an error, but a new store over the same folder still has the
 * counts and lookups. A second class checks that the check is refused when the site does not
 * download lists.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Misadex.Application.Failures;
using Misadex.Application.IpAccess.CheckIpListsNow;
using Misadex.IpAccess;
using Misadex.Web.Components.Messages;

namespace Misadex.Web.IpAccess.Tests;

/// <summary>
/// Starts with an empty data folder and sends every list URL to the local server.
/// </summary>
public sealed class ListTests() : Site(sampleLists: false, listServer: Lists.Urls.Single())
{
    /// <summary>
    /// This is static because the base constructor call needs the server's URL before any instance
    /// field exists. It also means the server starts once for the class.
    /// </summary>
    private static readonly WebApplication Lists = ServeListsAsync().GetAwaiter().GetResult();

    [Fact]
    public async Task CheckNowLoadsEachNewFileOnlyOnceAndKeepsItThroughAFailure()
    {
        IRenderedComponent<IpListStatusView> view = Render<IpListStatusView>();
        view.Find("footer button").Click();
        // The edition column is expected to show the served file's last-write date.
        string edition = File.GetLastWriteTimeUtc(Path.Combine("ip-lists", "ipv4.txt")).ToString("yyyy-MM-dd");
        view.WaitForAssertion(() => Assert.Equal(
            [[edition, "4", "–"], [edition, "1", "–"], [edition, "1", "–"], [edition, "2", "–"]],
            view.FindAll("tbody tr").Select(row => row.Children.Select(cell => cell.TextContent).Where((_, index) => index is 2 or 3 or 6))));
        Assert.Equal("The lists were checked.", Services.GetRequiredService<ToastService>().Toasts.Single().Text);
        DateTime? downloaded = Store.Lists()[0].DownloadedAt;

        view.Find("footer button").Click();
        view.WaitForAssertion(() => Assert.Equal(2, Services.GetRequiredService<ToastService>().Toasts.Count));
        // DownloadedAt is unchanged, so the second check fetched nothing new.
        Assert.Equal(downloaded, Store.Lists()[0].DownloadedAt);

        await Lists.StopAsync();
        await Services.GetRequiredService<CheckIpListsNow>().ExecuteAsync();
        // With the server gone, every list records a non-empty error.
        Assert.All(Store.Lists(), list => Assert.NotEqual("", list.LastError));

        // A new store over the same folder must reload from disk what the first check saved.
        IpAccessStore restarted = new(Options.Create(new IpAccessOptions { DataFolder = Folder }));
        Assert.Equal([4L, 1, 1, 2], restarted.Lists().Select(list => list.Count));
        Assert.Equal("GB", restarted.Find(IpListKind.Country, IPAddress.Parse("192.0.2.1")));
        Assert.Equal("", IpRanges.Parse(IpListKind.DataCentre, "198.51.100.0/24\n198.51.100.0/26\n198.51.100.64/26"u8.ToArray()).Find(IPAddress.Parse("198.51.100.200")));
    }
}

public sealed class ListsNotDownloadedTests() : Site(downloadLists: false)
{
    [Fact]
    public async Task CheckNowIsRefusedWhenTheSiteDoesNotDownloadTheLists()
    {
        IRenderedComponent<IpListStatusView> view = Render<IpListStatusView>();
        Assert.Equal("This site does not download the lists.", view.Find("footer button[disabled]").GetAttribute("title"));

        var result = await Services.GetRequiredService<CheckIpListsNow>().ExecuteAsync();
        Assert.Equal("This site does not download the lists, so they cannot be checked.", Services.GetRequiredService<IFailureTextFallback>().TextFor(result.Error!));
    }
}
