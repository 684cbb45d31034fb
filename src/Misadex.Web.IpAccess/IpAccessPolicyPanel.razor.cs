using Misadex.Application.IpAccess.ReadIpAccessPolicy;
using Misadex.Application.IpAccess.SaveIpAccessPolicy;
using Misadex.Application.Results;
using Misadex.IpAccess;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Messages;
using Misadex.Web.IpAccess.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Misadex.Web.IpAccess;

/// <summary>Who can get in, for one part of the site — the live address, the countries, the addresses.</summary>
public sealed partial class IpAccessPolicyPanel
{
    [Parameter]
    public string? Title { get; set; }

    /// <summary>Needs <see cref="Title"/> — otherwise there is nothing for it to sit beside.</summary>
    [Parameter]
    public Glyph? Glyph { get; set; }

    [Parameter]
    public int Level { get; set; } = 2;

    [Parameter]
    public string? Path { get; set; }

    [Inject]
    private ReadIpAccessPolicy Read { get; set; } = null!;

    [Inject]
    private SaveIpAccessPolicy Save { get; set; } = null!;

    [Inject]
    private IStringLocalizer<IpAccessScreenText> Text { get; set; } = null!;

    [Inject]
    private IOptions<IpAccessOptions> Options { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    private ReadIpAccessPolicyOutput? read;
    private ResultError? refusal;
    private IReadOnlyList<ResultError>? errors;
    private bool saving;

    private IpAccessPolicy kept = new();
    private bool geoFencing;
    private List<string> countries = [];
    private List<IpEntry> allowed = [];
    private Dictionary<string, List<IpEntry>> paths = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Below a title the sections sit one heading level deeper, so at Level 2 they get 3.
    /// </summary>
    private int SectionLevel => Title is null ? Level : Level + 1;

    /// <summary>
    /// Compares canonical signatures, not objects. It is false until the read has succeeded.
    /// </summary>
    private bool Changed => read is not null && Signature(Edited()) != Signature(kept);

    protected override async Task OnInitializedAsync()
    {
        var result = await Read.ExecuteAsync(new ReadIpAccessPolicyInput(Path));

        if (!result.IsSuccess)
        {
            refusal = result.Error;
            return;
        }

        read = result.Value;
        Edit(read.Policy);
    }

    private void Edit(IpAccessPolicy policy)
    {
        kept = policy;

        geoFencing = policy.GeoFencingEnabled;
        countries = [.. policy.AllowedCountries];
        // Any half-chosen country is dropped when the form is reset.
        adding = null;
        allowed = IpEntries.ToEdit(policy.AllowedAddresses);
        // Only the read's stored paths get a section, and Edited builds PathAddresses from these
        // sections alone.
        paths = new Dictionary<string, List<IpEntry>>(StringComparer.OrdinalIgnoreCase);

        foreach (var stored in read!.StoredPaths)
        {
            // A stored path with no addresses gets an empty list.
            paths[stored] = IpEntries.ToEdit(policy.PathAddresses.TryGetValue(stored, out var value) ? value : []);
        }
    }

    private IpAccessPolicy Edited() => new()
    {
        GeoFencingEnabled = geoFencing,
        AllowedCountries = [.. countries],
        AllowedAddresses = IpEntries.ToSave(allowed),
        PathAddresses = paths
            .Where(path => IpEntries.ToSave(path.Value).Count > 0)
            .ToDictionary(path => path.Key, path => IpEntries.ToSave(path.Value), StringComparer.OrdinalIgnoreCase),
        ChangedBy = kept.ChangedBy,
        ChangedAt = kept.ChangedAt,
    };

    private static string Signature(IpAccessPolicy policy)
    {
        var parts = new List<string> { policy.GeoFencingEnabled ? "on" : "off" };
        // Countries match whatever their case and spaces, but their order counts: ["DE","FR"] and
        // ["FR","DE"] differ.
        parts.Add(string.Join(',', policy.AllowedCountries.Select(country => country.Trim().ToUpperInvariant())));
        parts.Add(IpEntries.Signature(policy.AllowedAddresses));

        // Sorted so that dictionary order never counts as a change.
        parts.AddRange(policy.PathAddresses
            .Where(path => path.Value.Count > 0)
            .OrderBy(path => path.Key, StringComparer.OrdinalIgnoreCase)
            .Select(path => path.Key + ":" + IpEntries.Signature(path.Value)));

        // The parts are joined with the group-separator control character.
        return string.Join('\u001d', parts);
    }

    private async Task SaveAsync()
    {
        // Old failures are cleared before the new attempt.
        errors = null;
        saving = true;

        try
        {
            var result = await Save.ExecuteAsync(new SaveIpAccessPolicyInput(Edited(), Path));

            if (!result.IsSuccess)
            {
                errors = result.Errors;
                // On failure the edits stay as they are, and the finally block still clears
                // saving.
                return;
            }

            Edit(result.Value);

            // Saving does not say how the new policy treats the current visitor, so that is read again.
            var reread = (await Read.ExecuteAsync(new ReadIpAccessPolicyInput(Path))).Value;

            // If the re-read fails, You keeps its previous value.
            if (reread is not null)
            {
                // Only You is taken from the re-read, so StoredPaths stays as first read.
                read = read with { You = reread.You };
            }

            Toasts.Show(ToastKind.Success, Text["Policy.Saved"]);
        }
        finally
        {
            saving = false;
        }
    }

    private IReadOnlyList<CountryRow> CountryRows =>
    [
        .. countries.Select(code =>
        {
            var country = IpCountries.Find(code);

            return country is null
                ? new CountryRow(code, null, code, NotACountry(code))
                : new CountryRow(code, country, IpAccessDisplay.Country(country), null);
        }),
    ];

    private IpCountry? adding;

    /// <summary>One row of the countries table — the code as kept, the country it names if any, the text shown and what is wrong with it.</summary>
    private sealed record CountryRow(string Code, IpCountry? Country, string Text, string? Problem);

    /// <summary>
    /// Every country that can still be chosen. A country cannot be named twice, so the list shrinks as
    /// countries are added rather than being filled with everything and marked off afterwards.
    /// </summary>
    private IReadOnlyList<IpCountry> CountriesToAdd =>
    [
        .. IpCountries.All.Where(country => !countries.Contains(country.Code, StringComparer.OrdinalIgnoreCase)),
    ];

    /// <summary>The code next to the name — a code alone is meaningless to most readers, a name alone is ambiguous.</summary>
    private static string CandidateText(IpCountry? country) => country is null ? string.Empty : $"{country.Code} – {country.Name}";

    private string NotACountry(string code)
    {
        var suggestion = IpCountries.SuggestionFor(code);

        return suggestion is null
            ? Text["Policy.NotACountryNone"]
            : Text["Policy.NotACountryMeant", suggestion.Code, suggestion.Name];
    }

    private void AddCountry(IpCountry? country)
    {
        // A null choice only clears the picker. A code already present in any case is not added
        // twice.
        if (country is not null && !countries.Contains(country.Code, StringComparer.OrdinalIgnoreCase))
        {
            countries.Add(country.Code);
        }

        adding = null;
    }

    /// <summary>
    /// Removes every case variant of the code.
    /// </summary>
    private void RemoveCountry(string code) => countries.RemoveAll(kept => string.Equals(kept, code, StringComparison.OrdinalIgnoreCase));

    /// <summary>The failures the path it stands at returned — the one list goes to every section, each taking out its own.</summary>
    private IReadOnlyList<ResultError>? PathFailures(string path) =>
        errors?.Where(error => error.Arguments?.TryGetValue("path", out var value) is true
            && string.Equals(value as string, path, StringComparison.OrdinalIgnoreCase)).ToList();
}
