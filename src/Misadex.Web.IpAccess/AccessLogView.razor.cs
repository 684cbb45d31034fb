namespace Misadex.Web.IpAccess;

using System.Collections.Generic;
using System.Globalization;
using Application.Results;
using Microsoft.AspNetCore.Components;
using Localization;
using Application.Failures;
using Application.IpAccess.ReadAccessLog;
using Web.Components;
using Web.Components.Failures;
using Web.Components.Icons;
using Web.Components.Tables;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Misadex.IpAccess;

/// <summary>
/// Shows the recent requests that were turned away and the iCloud Private Relay requests seen over
/// the last days.
/// </summary>
public sealed partial class AccessLogView
{
    /// <summary>The most recent rows to show.</summary>
    [Parameter]
    public int Limit { get; set; } = 500;

    /// <summary>How far back the iCloud Private Relay requests are counted, in whole days.</summary>
    [Parameter]
    public int PrivateRelayDays { get; set; } = 30;

    /// <summary>The heading level of the tables.</summary>
    [Parameter]
    public int Level { get; set; } = 2;

    [Parameter]
    public Glyph? Glyph { get; set; }

    [Inject]
    private ReadAccessLog Read { get; set; } = default!;

    [Inject]
    private IStringLocalizer<IpAccessScreenText> Text { get; set; } = default!;

    [Inject]
    private IOptions<IpAccessOptions> Options { get; set; } = default!;

    /// <summary>
    /// Set only when the read succeeds, and failures only when it fails; both stay null while the
    /// read is still running.
    /// </summary>
    private ReadAccessLogOutput? log;
    private IReadOnlyList<ResultError>? failures;

    /// <summary>
    /// Runs once per component instance, so later changes to Limit or PrivateRelayDays do not read
    /// the log again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Limit and PrivateRelayDays are passed on as given, with no bounds applied here.
        Result<ReadAccessLogOutput> result = await Read.ExecuteAsync(
            new ReadAccessLogInput(Limit: Limit, PrivateRelayDays: PrivateRelayDays));
        // On failure only the errors are kept and log stays null, so the view never holds both.
        if (result.IsSuccess == false)
        {
            failures = result.Errors;
            return;
        }
        log = result.Value;
    }

    /// <summary>
    /// The reason, as a person reads it.
    /// </summary>
    private string ReasonOf(BlockedRequest request) =>
        IpAccessDisplay.VerdictOf(request.Verdict) is Verdict verdict
            ? Text[$"Verdict.{verdict}"]
            : request.Verdict;

    /// <summary>
    /// What the table searches against: the reason as the column shows it, and its longer description.
    /// </summary>
    private string ReasonFilterText(BlockedRequest request) =>
        IpAccessDisplay.VerdictOf(request.Verdict) is Verdict verdict
            ? $"{Text[$"Verdict.{verdict}"]} {IpAccessText.Describe(verdict, Options.Value.ApplicationName)}"
            : request.Verdict;

    /// <summary>
    /// A stored verdict that no longer maps to a Verdict gets the Unrecognised glyph, in step with
    /// ReasonOf, which then shows the stored text as it is.
    /// </summary>
    private static Glyph GlyphOf(BlockedRequest request) =>
        IpAccessDisplay.VerdictOf(request.Verdict) is Verdict verdict
            ? IpAccessGlyphs.Of(verdict)
            : IpAccessGlyphs.Unrecognised;

    /// <summary>
    /// The day as somebody reads it, or as it was stored when it cannot be read.
    /// </summary>
    private static string DayOf(PrivateRelayDay day) =>
        DateOnly.TryParseExact(day.Day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly parsed) == false
            ? day.Day
            : parsed.ToString("d", CultureInfo.CurrentCulture);

    /// <summary>
    /// What a request carried, or a dash where a column would otherwise be empty.
    /// </summary>
    private static string Or(string value) => string.IsNullOrWhiteSpace(value) ? "–" : value;

    /// <summary>
    /// The full name with the code as well, or a dash when the request carried none.
    /// </summary>
    private static string CountryOf(BlockedRequest request) =>
        string.IsNullOrWhiteSpace(request.Country)
            ? "–"
            : IpAccessDisplay.Country(request.Country);
}
