namespace Misadex.Web.IpAccess;

using System.Linq;
using System.Globalization;
using System.Net;
using Misadex.Application.Failures;
using Misadex.Application.IpAccess.ReadAccessLog;
using Misadex.Application.Results;
using Misadex.IpAccess;
using Localization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

/// <summary>
/// What the screens show when there is nothing to show, kept in one place because every table says
/// these things the same way and one table should not say them differently from the next.
/// </summary>
internal static class IpAccessDisplay
{
    /// <summary>
    /// This one dash stands for every empty value on these screens.
    /// </summary>
    private const string Dash = "–";

    /// <summary>
    /// When something happened, in UTC, which is how it is stored, shown in the configured time zone.
    /// </summary>
    public static string Time(DateTime? utc, IpAccessOptions options)
    {
        // Null and default(DateTime) both mean nothing happened.
        if (utc is not DateTime value || value == default)
        {
            return Dash;
        }

        TimeZoneInfo zone = Zone(options.TimeZoneId);
        // ConvertTimeFromUtc throws for a Local-kind value. Forcing the kind to Utc avoids that
        // and treats the stored value as UTC whatever kind it arrived with.
        DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(value, DateTimeKind.Utc), zone);

        // "g" is the culture's short date with short time.
        return local.ToString("g", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// A count, or the same dash as an empty column.
    /// </summary>
    public static string Count(long count) => count <= 0L ? Dash : count.ToString("N0", CultureInfo.CurrentCulture);

    /// <summary>
    /// The country's name when the code is a known country, otherwise the code as it was stored.
    /// </summary>
    public static string Country(string code) =>
        IpCountries.Find(code) is IpCountry country
            ? Country(country)
            : code;

    /// <summary>
    /// The full name, with the code as well.
    /// </summary>
    public static string Country(IpCountry country) => country.Name + " (" + country.Code + ")";

    /// <summary>The request's reason, when the value it was stored as is a known verdict.</summary>
    public static Verdict? VerdictOf(string name) =>
        Enum.TryParse(name, ignoreCase: false, out Verdict verdict) && Enum.IsDefined(verdict)
            ? verdict
            : null;

    /// <summary>
    /// A blank id, an id not found, or a zone that cannot be read all fall back to the server's
    /// local zone, so a bad setting shifts the times instead of breaking the screen.
    /// </summary>
    private static TimeZoneInfo Zone(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return TimeZoneInfo.Local;
        }
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(id);
        }
        catch (Exception exception) when (exception is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return TimeZoneInfo.Local;
        }
    }
}

/// <summary>
/// Says the address checks' own failures in localised words, so that the problem list, the entry
/// forms and the request log all say a given failure the same way.
/// </summary>
internal sealed class IpAccessFailureWords(IStringLocalizer<IpAccessScreenText> text, IOptions<IpAccessOptions> options) : IFailureTextFallback
{
    /// <summary>
    /// Null means this source has no words for the failure. That covers an unknown code, and also a
    /// known code whose expected argument is missing or has another type.
    /// </summary>
    public string? TextFor(ResultError error)
    {
        ArgumentNullException.ThrowIfNull(error);

        switch (error.Code)
        {
            case "IpAccess.PersonRequired":
                return text["Failure.PersonRequired"];

            case "IpAccess.NotKept":
                return text["Failure.NotKept"];

            case "IpAccess.ListsNotDownloaded":
                return text["Failure.ListsNotDownloaded"];

            case "IpAccess.OutOfRange":
                return OutOfRange(error);

            case "IpAccess.NotAPattern":
                return NotAPattern(error);

            case "IpAccess.NoDescription":
                // A missing address gives null rather than a text about an empty address.
                return Entry(EntryProblemKind.Missing, Argument<string>(error, "address"), error);

            case "IpAccess.DescriptionTooLong":
                return Entry(EntryProblemKind.TooLong, Argument<string>(error, "address"), error);

            case "IpAccess.Duplicate":
                return Duplicate(error);

            case "IpAccess.NoAddresses":
                // This failure names no address, so an empty one is passed.
                return Entry(EntryProblemKind.NoAddresses, "", error);

            case "IpAccess.NotACountry":
                return NotACountry(error);

            case "IpAccess.UnknownPath":
                {
                    string? path = Argument<string>(error, "path");
                    // Without a path there is nothing to name, so the result is null.
                    return path is null ? null : IpAccessText.Describe(new EntryProblem(EntryProblemKind.UnknownPath, "", path: path));
                }

            case "IpAccess.ChangedMeanwhile":
                // A missing changedBy still gives a text, with an empty name.
                return Entry(EntryProblemKind.ChangedMeanwhile, Argument<string>(error, "changedBy") ?? "", error);

            case "IpAccess.WouldLockYouOut":
                return WouldLockYouOut(error);

            case "IpAccess.AddressUnknown":
                {
                    // No address is passed here, unlike WouldLockYouOut.
                    return Value<Verdict>(error, "verdict") is Verdict verdict
                        ? IpAccessText.OwnAccess(verdict, null, options.Value.ApplicationName)
                        : null;
                }
        }
        return null;
    }

    /// <summary>One address entry problem, by the address and the path it was entered for.</summary>
    private static string? Entry(EntryProblemKind kind, string? address, ResultError error) =>
        address is null
            ? null
            : IpAccessText.Describe(new EntryProblem(kind, address, path: Argument<string>(error, "path")));

    private static string? NotACountry(ResultError error)
    {
        string? country = Argument<string>(error, "country");
        return country is null
            ? null
            : IpAccessText.Describe(new EntryProblem(EntryProblemKind.UnknownCountry, country)
            {
                SuggestedCountry = IpCountries.Find(Argument<string>(error, "suggestion")),
            });
    }

    /// <summary>Names which detail was repeated, so that somebody fixes the right one of the copies.</summary>
    private string? Duplicate(ResultError error)
    {
        string? address = Argument<string>(error, "address");
        // An empty or missing address means the path itself was named twice, not an address within
        // it.
        if (string.IsNullOrEmpty(address))
        {
            string? path = Argument<string>(error, "path");
            return path is null ? null : text["Failure.PathTwice", path];
        }
        return IpAccessText.Describe(new EntryProblem(EntryProblemKind.DuplicateAddress, address));
    }

    /// <summary>The whole rejection, with the text inside it.</summary>
    private static string? NotAPattern(ResultError error)
    {
        if (Value<IpPatternProblemKind>(error, "problem") is not IpPatternProblemKind problem)
        {
            return null;
        }
        return IpAccessText.Describe(new IpPatternProblem(
            problem,
            Argument<string>(error, "address") ?? "",
            suggestion: Argument<string>(error, "suggestion"),
            maxPrefix: Value<int>(error, "maxPrefix")));
    }

    /// <summary>Why the change would lock somebody out, with the address behind it.</summary>
    private string? WouldLockYouOut(ResultError error)
    {
        if (Value<Verdict>(error, "verdict") is not Verdict verdict
            || Argument<string>(error, "address") is not string address
            || IPAddress.TryParse(address, out IPAddress? ip) == false)
        {
            return null;
        }
        return IpAccessText.OwnAccess(verdict, ip, options.Value.ApplicationName);
    }

    private string? OutOfRange(ResultError error)
    {
        // All three must be boxed ints. A long or a string under any of these names gives null.
        if (Value<int>(error, "value") is not int value
            || Value<int>(error, "min") is not int minimum
            || Value<int>(error, "max") is not int maximum)
        {
            return null;
        }
        return text["Failure.OutOfRange", value, minimum, maximum];
    }

    /// <summary>
    /// A value of another type gives null instead of throwing.
    /// </summary>
    private static T? Argument<T>(ResultError error, string name)
        where T : class =>
        error.Arguments?.TryGetValue(name, out object? value) == true ? value as T : null;

    private static T? Value<T>(ResultError error, string name)
        where T : struct =>
        error.Arguments?.TryGetValue(name, out object? value) == true && value is T typed ? typed : null;
}
