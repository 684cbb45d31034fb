using System.Globalization;

namespace Misadex.IpAccess;

public sealed record IpCountry(string Code, string Name);

/// <summary>The countries .NET knows, by their two-letter codes.</summary>
public static class IpCountries
{
    public static IReadOnlyList<IpCountry> All { get; } =
    [
        .. CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(culture => new RegionInfo(culture.Name))
            .Where(region => region.TwoLetterISORegionName.All(char.IsAsciiLetterUpper))
            .DistinctBy(region => region.TwoLetterISORegionName)
            .Select(region => new IpCountry(region.TwoLetterISORegionName, region.EnglishName))
            .OrderBy(country => country.Name, StringComparer.InvariantCulture),
    ];

    public static IpCountry? Find(string? code)
        => All.FirstOrDefault(country => string.Equals(country.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>The country somebody probably meant by a text that is no code: its name, or UK for GB.</summary>
    public static IpCountry? SuggestionFor(string text)
        => string.Equals(text.Trim(), "UK", StringComparison.OrdinalIgnoreCase)
            ? Find("GB")
            : All.FirstOrDefault(country => string.Equals(country.Name, text.Trim(), StringComparison.OrdinalIgnoreCase));
}
