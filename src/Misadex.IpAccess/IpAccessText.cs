/*
 * Turns verdicts and entry problems into the English sentences that the guard sends with a 403 and
 * that the screens show. Each method picks its sentence with a switch on the problem's kind and
 * fills in the application name, address, path or suggestion the problem carries. OwnAccess puts
 * the address a verdict was judged for in front of that verdict's sentence.
 */
using System.Net;

namespace Misadex.IpAccess;

/// <summary>The guard's sentences in English: why a request is turned away, and what is wrong with an entry.</summary>
public static class IpAccessText
{
    /// <summary>
    /// Allowed has a sentence too, and any verdict not named here gets the general last sentence.
    /// </summary>
    public static string Describe(Verdict verdict, string applicationName) => verdict switch
    {
        Verdict.Allowed => $"Your address may reach {applicationName}.",
        Verdict.NotOnTheList => $"Your address is not on the list of addresses that may reach {applicationName}.",
        Verdict.CountryNotAllowed => $"{applicationName} cannot be reached from your country.",
        Verdict.CountryUnknown => $"{applicationName} cannot tell which country your address is in, so it cannot let you in.",
        Verdict.VpnOrDataCentre => $"{applicationName} cannot be reached through a VPN or from a data centre.",
        Verdict.Tor => $"{applicationName} cannot be reached through Tor.",
        Verdict.CannotVerify => $"{applicationName} cannot check your address just now.",
        Verdict.WrongPath => $"Your address may not reach this part of {applicationName}.",
        _ => $"{applicationName} turned the request away.",
    };

    /// <summary>
    /// With no known address the change cannot be checked, so the text says that instead of warning
    /// of a lock-out; both forms end with the verdict's own sentence.
    /// </summary>
    public static string OwnAccess(Verdict verdict, IPAddress? address, string applicationName) => address is null
        ? $"Your address is not known, so this change cannot be checked against it: {Describe(verdict, applicationName)}"
        : $"This change would lock you out from {address}: {Describe(verdict, applicationName)}";

    public static string Describe(IpPatternProblem problem) => problem.Kind switch
    {
        IpPatternProblemKind.PrefixTooLong => $"The prefix of {problem.Address} is too long: at most /{problem.MaxPrefix}.",
        IpPatternProblemKind.HostBitsSet => $"{problem.Address} is not the start of its network: did you mean {problem.Suggestion}?",
        _ => $"\"{problem.Address}\" is not an IP address or a CIDR pattern such as 192.0.2.0/24.",
    };

    public static string Describe(EntryProblem problem)
    {
        // Empty when the problem belongs to the site-wide list, so the sentence names no path.
        string forPath = problem.Path is null ? "" : $" (for {problem.Path})";
        // For ChangedMeanwhile, Address carries the changer's name, with "Somebody" when it is
        // empty; for UnknownCountry it carries the text that was not a code. DuplicateAddress
        // takes the last arm.
        return problem.Kind switch
        {
            EntryProblemKind.Missing => $"Say what {problem.Address} is for{forPath}.",
            EntryProblemKind.TooLong => $"The description of {problem.Address}{forPath} is longer than {EntryProblem.MaxDescription} characters.",
            EntryProblemKind.NoAddresses => "Give at least one address.",
            EntryProblemKind.UnknownPath => $"{problem.Path} is not a part of the site with its own address list.",
            EntryProblemKind.ChangedMeanwhile => $"{(problem.Address.Length > 0 ? problem.Address : "Somebody")} changed the policy meanwhile: reload it and make your change again.",
            EntryProblemKind.UnknownCountry => $"\"{problem.Address}\" is not a country code."
                + (problem.SuggestedCountry is { } country ? $" Did you mean {country.Code} ({country.Name})?" : ""),
            _ => $"{problem.Address} is listed twice{forPath}.",
        };
    }
}
