/*
 * Checks the IP access policy from four sides. It covers the panel's save and its refreshed
 * verdict for the visitor, and the order of the rules inside the store's verdict. It also covers
 * address-pattern parsing with the problem reported for each bad pattern. Finally it covers the
 * save use case, which reports all validation faults together and then refuses changes that would
 * lock out or cannot be checked against the visitor. The visitor is the fixed address from Site
 * unless a test clears it.
 */
using System.Net;
using AngleSharp.Dom;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Misadex.Application.Failures;
using Misadex.Application.IpAccess.SaveIpAccessPolicy;
using Misadex.IpAccess;
using Misadex.Web.Components.Messages;

namespace Misadex.Web.IpAccess.Tests;

public sealed class PolicyTests : Site
{
    private static IElement SaveButton(IRenderedComponent<IpAccessPolicyPanel> panel) => panel.FindAll("button").Single(button => button.TextContent == "Save");

    [Fact]
    public void PanelSavesAnAddressAndReadsTheVisitorsVerdictAgain()
    {
        Store.Save(new IpAccessPolicy { GeoFencingEnabled = true });
        IRenderedComponent<IpAccessPolicyPanel> panel = Render<IpAccessPolicyPanel>();
        // Before any edit, Save is disabled and the panel says the visitor's address has no known
        // country.
        Assert.Contains("Misadex cannot tell which country your address is in", panel.Markup);
        Assert.True(SaveButton(panel).HasAttribute("disabled"));

        panel.FindAll("input[aria-label='Address or CIDR pattern']")[0].Change("203.0.113.250");
        panel.FindAll("input[aria-label='What it is']")[0].Change("office");
        SaveButton(panel).Click();

        // Adding the visitor's own address turns the verdict to Allowed. Save is disabled again
        // once the change is saved.
        panel.WaitForAssertion(() => Assert.Contains("Allowed", panel.Find(".marker--positive").TextContent));
        Assert.True(SaveButton(panel).HasAttribute("disabled"));
        Assert.Equal("The policy was saved.", Services.GetRequiredService<ToastService>().Toasts.Single().Text);
        Assert.Equal("203.0.113.250", Store.Policy.AllowedAddresses.Single().Ip);
    }

    [Theory]
    [InlineData(null, "/", null, true, Verdict.CannotVerify)]
    [InlineData("192.0.2.10", "/", "anna", true, Verdict.NotOnTheList)]
    [InlineData("203.0.113.150", "/", "anna", true, Verdict.Allowed)]
    [InlineData("203.0.113.200", "/", null, true, Verdict.Allowed)]
    [InlineData("198.51.100.9", "/Admin/users", null, true, Verdict.Allowed)]
    [InlineData("192.0.2.20", "/admin", null, true, Verdict.WrongPath)]
    [InlineData("192.0.2.10", "/admin", null, true, Verdict.NotOnTheList)]
    [InlineData("203.0.113.130", "/administrator", null, false, Verdict.Allowed)]
    [InlineData("192.0.2.66", "/", null, true, Verdict.Tor)]
    [InlineData("198.51.100.200", "/", null, true, Verdict.VpnOrDataCentre)]
    [InlineData("203.0.113.130", "/", null, true, Verdict.CountryUnknown)]
    [InlineData("198.51.100.7", "/", null, true, Verdict.CountryNotAllowed)]
    [InlineData("2001:db8::1", "/", null, true, Verdict.Allowed)]
    public void TheVerdictFollowsTheRulesInOrder(string? address, string path, string? user, bool geoFencing, Verdict expected)
    {
        Store.Save(new PersonAddresses { Person = "anna", Path = "/", OnlyFromTheseAddresses = true, Entries = [new() { Ip = "203.0.113.150" }] });
        IpAccessPolicy policy = new()
        {
            GeoFencingEnabled = geoFencing,
            AllowedCountries = ["GB", "NL"],
            AllowedAddresses = [new() { Ip = "203.0.113.192/26" }],
            PathAddresses = new() { ["/admin"] = [new() { Ip = "198.51.100.9" }], ["/shop"] = [new() { Ip = "192.0.2.20" }] },
        };

        // A null address means the visitor's address is unknown.
        Assert.Equal(expected, Store.VerdictOf(policy, address is null ? null : IPAddress.Parse(address), path, user));
    }

    [Fact]
    public void WithoutTheCountryListGeoFencingCannotVerify()
    {
        // This store's data folder holds no lists, so geo-fencing has nothing to look a country up
        // in.
        IpAccessStore empty = new(Options.Create(new IpAccessOptions { DataFolder = Path.Combine(Folder, "empty") }));
        Assert.Equal(Verdict.CannotVerify, empty.VerdictOf(new() { GeoFencingEnabled = true }, IPAddress.Parse("192.0.2.10"), "/", null));
    }

    [Theory]
    [InlineData("10", IpPatternProblemKind.NotAnAddress, null, null)]
    [InlineData("300.1.1.1", IpPatternProblemKind.NotAnAddress, null, null)]
    [InlineData("192.0.2.0/33", IpPatternProblemKind.PrefixTooLong, null, 32)]
    [InlineData("10.0.0.1/8", IpPatternProblemKind.HostBitsSet, "10.0.0.0/8", null)]
    [InlineData("2001:db8::1/32", IpPatternProblemKind.HostBitsSet, "2001:db8::/32", null)]
    public void APatternThatIsNoneIsRefusedWithItsProblem(string text, IpPatternProblemKind kind, string? suggestion, int? maxPrefix)
    {
        // Range returns null for a refused pattern and reports why through the out parameter.
        Assert.Null(IpPatterns.Range(text, out IpPatternProblem? problem));
        Assert.Equal((kind, suggestion, maxPrefix), (problem!.Kind, problem.Suggestion, problem.MaxPrefix));
    }

    [Fact]
    public async Task SaveRefusesEveryFaultAtOnceThenALockOutInItsOwnWords()
    {
        // A policy is saved by another user at a time that the new policy does not carry, so this
        // save also meets a concurrent change.
        Store.Save(new IpAccessPolicy { ChangedBy = "omar", ChangedAt = DateTime.UtcNow });
        IpAccessPolicy policy = new()
        {
            AllowedCountries = ["UK"],
            AllowedAddresses = [new() { Ip = "10.0.0.1/8", Description = "a" }, new() { Ip = "300.1.1.1", Description = "b" }, new() { Ip = "192.0.2.5" },
                new() { Ip = "192.0.2.6", Description = new('x', 201) }, new() { Ip = "192.0.2.6", Description = "c" }],
            PathAddresses = new() { ["/admin"] = [new() { Ip = "192.0.2.0/33", Description = "d" }], ["/nope"] = [] },
        };

        SaveIpAccessPolicy save = Services.GetRequiredService<SaveIpAccessPolicy>();
        // No path is given, and no lock-out fault appears among the expected faults.
        var result = await save.ExecuteAsync(new(policy, null));

        IFailureTextFallback words = Services.GetRequiredService<IFailureTextFallback>();
        Assert.Equal(
        [
            "\"UK\" is not a country code. Did you mean GB (United Kingdom)?",
            "10.0.0.1/8 is not the start of its network: did you mean 10.0.0.0/8?",
            "\"300.1.1.1\" is not an IP address or a CIDR pattern such as 192.0.2.0/24.",
            "Say what 192.0.2.5 is for.",
            "The description of 192.0.2.6 is longer than 200 characters.",
            "192.0.2.6 is listed twice.",
            "The prefix of 192.0.2.0/33 is too long: at most /32.",
            "/nope is not a part of the site with its own address list.",
            "omar changed the policy meanwhile: reload it and make your change again.",
        ], result.Errors.Select(words.TextFor));
        // The concurrent-change fault carries no field.
        Assert.Equal(["AllowedCountries", "AllowedAddresses", "PathAddresses", null], result.Errors.Select(error => error.Field).Distinct());

        // Passing the stored ChangedAt clears the concurrency check. That leaves only the lock-out
        // check against the visitor for path "/".
        var lockedOut = await save.ExecuteAsync(new(new() { GeoFencingEnabled = true, AllowedCountries = ["GB"], ChangedAt = Store.Policy.ChangedAt }, "/"));
        // Once the visitor's address is cleared, the change cannot be checked against it and is
        // refused.
        Visit.Connection.RemoteIpAddress = null;
        var unknown = await save.ExecuteAsync(new(new() { ChangedAt = Store.Policy.ChangedAt }, "/"));

        Assert.Equal("This change would lock you out from 203.0.113.250: Misadex cannot tell which country your address is in, so it cannot let you in.", words.TextFor(lockedOut.Error!));
        Assert.Equal("Your address is not known, so this change cannot be checked against it: Misadex cannot check your address just now.", words.TextFor(unknown.Error!));
        // ChangedBy is unchanged, so neither refused save replaced the stored policy.
        Assert.Equal("omar", Store.Policy.ChangedBy);
    }
}
