/*
 * Sends requests through forwarded-header handling and the IP access guard. It then checks that
 * each turned-away request appears in the access log view with its reason, country and path, and
 * is counted there.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Misadex.IpAccess;

namespace Misadex.Web.IpAccess.Tests;

public sealed class GuardTests : Site
{
    // From loopback through forwarded headers and the guard, as the example wires them.
    private async Task<(int Status, string Body)> RequestAsync(string from, string path)
    {
        ApplicationBuilder site = new(Services);
        site.UseForwardedHeaders(new ForwardedHeadersOptions { ForwardedHeaders = ForwardedHeaders.XForwardedFor });
        site.UseMiddleware<IpAccessGuard>();
        site.Run(context => context.Response.WriteAsync("page"));
        DefaultHttpContext request = new()
        {
            Connection = { RemoteIpAddress = IPAddress.Loopback },
            Request = { Path = path, Headers = { ["X-Forwarded-For"] = from } },
            Response = { Body = new MemoryStream() },
        };
        await site.Build()(request);
        return (request.Response.StatusCode, System.Text.Encoding.UTF8.GetString(((MemoryStream)request.Response.Body).ToArray()));
    }

    [Fact]
    public async Task TheGuardTurnsAwayRecordsAndCountsAndTheLogShowsIt()
    {
        Store.Save(new IpAccessPolicy { GeoFencingEnabled = true, AllowedCountries = ["GB"] });

        Assert.Equal((403, "Misadex cannot be reached through Tor."), await RequestAsync("192.0.2.66", "/shop"));
        Assert.Equal((403, "Misadex cannot be reached from your country."), await RequestAsync("203.0.113.5", "/"));
        Assert.Equal((200, "page"), await RequestAsync("192.0.2.10", "/"));

        IRenderedComponent<AccessLogView> log = Render<AccessLogView>();
        // Rows are expected newest first, so the later country refusal comes before the Tor
        // refusal. Cells 1 to 4 are address, reason, country and path. The allowed request is not
        // logged.
        Assert.Equal(
            [["203.0.113.5", "Country not allowed", "France (FR)", "/"], ["192.0.2.66", "Tor", "United Kingdom (GB)", "/shop"]],
            log.FindAll("table")[0].QuerySelectorAll("tbody tr").Select(row => row.Children.Skip(1).Take(4).Select(cell => cell.TextContent.Trim())));
        // After the first cell of the second table, the two remaining cells each read 1, one for
        // each refusal.
        Assert.Equal(["1", "1"], log.FindAll("table")[1].QuerySelectorAll("tbody td").Skip(1).Select(cell => cell.TextContent));
    }

    [Fact]
    public void TheLogRefusesALimitOutOfRange()
    {
        // A Limit of 0 lies below the range 1 to 1000, so the view shows an alert.
        IRenderedComponent<AccessLogView> log = Render<AccessLogView>(parameters => parameters.Add(view => view.Limit, 0));
        Assert.Equal("0 is out of range: give a number from 1 to 1000.", log.Find("[role=alert]").TextContent);
    }
}
