/*
 * Loads the guard's IP list states once through ReadIpLists and renders them as a Panel holding a
 * RowList, with columns for name and source, flags, edition, range count, download and check
 * times, and last error. The footer button runs CheckIpListsNow and swaps in the lists it returns.
 * The fields lists, downloadsLists, failure and checking carry state from the load and the check
 * into rendering. An OperationFailure sits above the panel and shows whichever call failed last.
 * The panel appears only once a read has succeeded.
 */
using Misadex.Application.IpAccess.CheckIpListsNow;
using Misadex.Application.IpAccess.ReadIpLists;
using Misadex.Application.Results;
using Misadex.IpAccess;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Failures;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Tables;
using Misadex.Web.IpAccess.Localization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Misadex.Web.IpAccess;

/// <summary>Shows the guard's few lists: when each was downloaded and checked, from
/// which source, and what it holds; an administrator can check every list for a new
/// file now.</summary>
public sealed class IpListStatusView : ComponentBase {
    /// <summary>The lead glyph; null for none.</summary>
    [Parameter]
    public Glyph? Glyph { get; set; }

    /// <summary>The nesting level of the panel (its header).</summary>
    [Parameter]
    public int Level { get; set; } = 2;

    /// <summary>
    /// The read use case, run a single time in OnInitializedAsync.
    /// </summary>
    [Inject]
    private ReadIpLists Read { get; set; } = null!;

    /// <summary>
    /// The check use case, run by the footer button through CheckNowAsync.
    /// </summary>
    [Inject]
    private CheckIpListsNow Check { get; set; } = null!;

    /// <summary>
    /// Stays null until the read succeeds, and the panel is skipped while it is null, so a failed
    /// read leaves only the failure on screen; each successful check replaces it.
    /// </summary>
    private IReadOnlyList<IpListState>? lists;
    /// <summary>
    /// Set only by the read; a check does not refresh it. When false, the check button is disabled
    /// and shows the Lists.NotDownloaded reason.
    /// </summary>
    private bool downloadsLists;
    /// <summary>
    /// The error of the latest read or check, handed to OperationFailure on every render; null
    /// shows nothing.
    /// </summary>
    private ResultError? failure;

    protected override async Task OnInitializedAsync() {
        // On failure the method returns early, so lists and downloadsLists keep their defaults
        // (null and false).
        Result<ReadIpListsOutput> result = await Read.ExecuteAsync();
        if (!result.IsSuccess) {
            failure = result.Error;
            return;
        }
        lists = result.Value.Lists;
        downloadsLists = result.Value.DownloadsLists;
    }

    /// <summary>
    /// An unknown kind falls back to the enum name, so a kind without a text key still gets a
    /// visible name.
    /// </summary>
    private string NameOf(IpListState list) {
        return list.Kind switch {
            IpListKind.Country => Text["Lists.Country"],
            IpListKind.DataCentre => Text["Lists.DataCentre"],
            IpListKind.Tor => Text["Lists.Tor"],
            IpListKind.PrivateRelay => Text["Lists.PrivateRelay"],
            _ => list.Kind.ToString()
        };
    }

    /// <summary>
    /// The source names are fixed and not localized; an unknown kind gets an empty supporting line.
    /// </summary>
    private static string SourceOf(IpListState list) {
        return list.Kind switch {
            IpListKind.Country => "DB-IP IP to Country Lite",
            IpListKind.DataCentre => "X4BNet lists_vpn",
            IpListKind.Tor => "The Tor Project",
            IpListKind.PrivateRelay => "Apple",
            _ => ""
        };
    }

    /// <summary>
    /// True while a check is awaited; the footer disables the button on it, so a second click
    /// cannot start an overlapping check.
    /// </summary>
    private bool checking;

    private async Task CheckNowAsync() {
        // Clears an earlier error first, so a successful check also removes a failure left by the
        // read or a previous check.
        failure = null;
        checking = true;
        try {
            Result<CheckIpListsNowOutput> result = await Check.ExecuteAsync();
            // On failure the old lists stay on screen next to the new error, and no toast is
            // shown.
            if (!result.IsSuccess) {
                failure = result.Error;
                return;
            }
            lists = result.Value.Lists;
            Toasts.Show(ToastKind.Success, Text["Lists.CheckedNow"]);
        } finally {
            // Runs on the early return and on an exception too, so the button cannot stay disabled
            // after a failed check.
            checking = false;
        }
    }

    /// <summary>
    /// The sequence numbers are fixed literals, one per call site, so the renderer can match frames
    /// between renders; gaps in the numbering do no harm as long as each site keeps its number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<OperationFailure>(0);
        builder.AddComponentParameter(1, nameof(OperationFailure.Error), failure);
        builder.CloseComponent();

        if (lists != null) {
            builder.OpenComponent<Panel>(2);
            builder.AddComponentParameter(3, nameof(Panel.Title), Text["Lists.Title"].Value);
            builder.AddComponentParameter(4, nameof(Panel.Glyph), Glyph);
            builder.AddComponentParameter(5, nameof(Panel.Level), Level);
            builder.AddComponentParameter(6, nameof(Panel.Footer), Footer);
            // The fragment is rebuilt on each render and reads lists at that moment, so a check's
            // new lists appear on the next render.
            builder.AddAttribute(7, nameof(Panel.ChildContent), (RenderFragment)(panel => {
                panel.OpenComponent<RowList<IpListState>>(8);
                panel.AddComponentParameter(9, nameof(RowList<IpListState>.Items), lists);
                panel.AddComponentParameter(10, nameof(RowList<IpListState>.Caption), Text["Lists.Caption"].Value);
                panel.AddComponentParameter(11, nameof(RowList<IpListState>.Expandable), false);
                panel.AddAttribute(12, nameof(RowList<IpListState>.Columns), (RenderFragment)(columns => {
                    columns.OpenComponent<LeadColumn<IpListState>>(13);
                    columns.AddComponentParameter(14, nameof(LeadColumn<IpListState>.Heading), Text["Lists.List"].Value);
                    columns.AddComponentParameter(15, nameof(LeadColumn<IpListState>.Title), (Func<IpListState, string>)NameOf);
                    columns.AddComponentParameter(16, nameof(LeadColumn<IpListState>.Supporting), (Func<IpListState, string>)SourceOf);
                    columns.CloseComponent();
                    columns.OpenComponent<TemplateColumn<IpListState>>(18);
                    columns.AddComponentParameter(19, nameof(TemplateColumn<IpListState>.Heading), Text["Flag"].Value);
                    // A row can show both markers: a list that is not in use and also old gets two
                    // warning triangles. A list that is in use and not old gets a dash instead.
                    // The clock is read at render time, so a list turns old on screen only when
                    // the component renders again.
                    columns.AddAttribute(20, nameof(TemplateColumn<IpListState>.ChildContent), (RenderFragment<IpListState>)(context => flags => {
                        if (!context.InUse) {
                            flags.OpenComponent<Marker>(21);
                            flags.AddComponentParameter(22, nameof(Marker.Shape), MarkerShape.Triangle);
                            flags.AddComponentParameter(23, nameof(Marker.Tone), MarkerTone.Warning);
                            flags.AddComponentParameter(24, nameof(Marker.Glyph), IpAccessGlyphs.NotInUse);
                            flags.AddAttribute(25, nameof(Marker.ChildContent), (RenderFragment)(marker => {
                                marker.AddContent(26, Text["Lists.NotInUse"].Value);
                            }));
                            flags.CloseComponent();
                        }
                        if (context.IsOld(Time.GetUtcNow().UtcDateTime)) {
                            flags.OpenComponent<Marker>(27);
                            flags.AddComponentParameter(28, nameof(Marker.Shape), MarkerShape.Triangle);
                            flags.AddComponentParameter(29, nameof(Marker.Tone), MarkerTone.Warning);
                            flags.AddComponentParameter(30, nameof(Marker.Glyph), IpAccessGlyphs.Old);
                            flags.AddAttribute(31, nameof(Marker.ChildContent), (RenderFragment)(marker => {
                                // The day count is truncated by the cast, so an OldAfter of 7.5
                                // days would read as 7.
                                marker.AddContent(32, Text["Lists.Old", (int)IpListState.OldAfter.TotalDays].Value);
                            }));
                            flags.CloseComponent();
                        }
                        if (context.InUse) {
                            // Reads the clock a second time, so this check and the one above can
                            // disagree only if the time crosses the old threshold between the two
                            // calls.
                            if (!context.IsOld(Time.GetUtcNow().UtcDateTime)) {
                                flags.OpenElement(33, "span");
                                flags.AddAttribute(34, "class", "row-list__none");
                                flags.AddContent(35, "–");
                                flags.CloseElement();
                            }
                        }
                    }));
                    columns.CloseComponent();
                    columns.OpenComponent<TextColumn<IpListState>>(37);
                    columns.AddComponentParameter(38, nameof(TextColumn<IpListState>.Heading), Text["Lists.Edition"].Value);
                    // An empty version shows as a dash, the same placeholder as the empty flag
                    // cell and the empty last error.
                    columns.AddComponentParameter(39, nameof(TextColumn<IpListState>.Value), (Func<IpListState, string>)(list => list.Version.Length > 0 ? list.Version : "–"));
                    columns.CloseComponent();
                    columns.OpenComponent<TextColumn<IpListState>>(41);
                    columns.AddComponentParameter(42, nameof(TextColumn<IpListState>.Heading), Text["Lists.Ranges"].Value);
                    columns.AddComponentParameter(43, nameof(TextColumn<IpListState>.Value), (Func<IpListState, string>)(list => IpAccessDisplay.Count(list.Count)));
                    columns.CloseComponent();
                    columns.OpenComponent<TextColumn<IpListState>>(45);
                    columns.AddComponentParameter(46, nameof(TextColumn<IpListState>.Heading), Text["Lists.Downloaded"].Value);
                    // Times are formatted by IpAccessDisplay.Time with the guard's options, so
                    // both time columns follow the same configured display.
                    columns.AddComponentParameter(47, nameof(TextColumn<IpListState>.Value), (Func<IpListState, string>)(list => IpAccessDisplay.Time(list.DownloadedAt, Options.Value)));
                    columns.CloseComponent();
                    columns.OpenComponent<TextColumn<IpListState>>(49);
                    columns.AddComponentParameter(50, nameof(TextColumn<IpListState>.Heading), Text["Lists.Checked"].Value);
                    columns.AddComponentParameter(51, nameof(TextColumn<IpListState>.Value), (Func<IpListState, string>)(list => IpAccessDisplay.Time(list.CheckedAt, Options.Value)));
                    columns.CloseComponent();
                    columns.OpenComponent<TextColumn<IpListState>>(53);
                    columns.AddComponentParameter(54, nameof(TextColumn<IpListState>.Heading), Text["Lists.LastError"].Value);
                    // The last error is shown as stored, or a dash when it is empty; it is the
                    // only column here given a Share value.
                    columns.AddComponentParameter(55, nameof(TextColumn<IpListState>.Value), (Func<IpListState, string>)(list => list.LastError.Length > 0 ? list.LastError : "–"));
                    columns.AddComponentParameter(56, nameof(TextColumn<IpListState>.Share), 1);
                    columns.CloseComponent();
                }));
                // Given to the RowList as its Empty content, carrying the Lists.Empty text.
                panel.AddAttribute(57, nameof(RowList<IpListState>.Empty), (RenderFragment)(empty => {
                    empty.OpenElement(58, "div");
                    empty.AddAttribute(59, "class", "empty-state");
                    empty.OpenElement(60, "p");
                    empty.AddContent(61, Text["Lists.Empty"].Value);
                    empty.CloseElement();
                    empty.CloseElement();
                }));
                panel.CloseComponent();
                // The credit is rendered inside the panel after the list, whatever the list holds.
                panel.OpenComponent<DbIpCredit>(63);
                panel.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// A property that builds a new fragment on each render, so Disabled and DisabledReason always
    /// reflect the current checking and downloadsLists values. While a check runs the button is
    /// disabled without a reason; the reason appears only when lists are not downloaded.
    /// </summary>
    private RenderFragment Footer => footer => {
        footer.OpenComponent<Button>(64);
        footer.AddComponentParameter(65, nameof(Button.Kind), ButtonKind.Secondary);
        footer.AddComponentParameter(66, nameof(Button.Glyph), IpAccessGlyphs.CheckNow);
        footer.AddComponentParameter(67, "type", "button");
        footer.AddComponentParameter(68, nameof(Button.Disabled), checking || !downloadsLists);
        footer.AddComponentParameter(69, nameof(Button.DisabledReason), downloadsLists ? null : Text["Lists.NotDownloaded"].Value);
        // Creating the callback with this as receiver makes Blazor re-render the component when
        // CheckNowAsync yields at its first await and again when it completes, so the disabled
        // state and the new lists become visible.
        footer.AddComponentParameter(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckNowAsync));
        footer.AddAttribute(71, nameof(Button.ChildContent), (RenderFragment)(content => {
            content.AddContent(72, Text["Lists.CheckNow"].Value);
        }));
        footer.CloseComponent();
    };

    /// <summary>The screen text.</summary>
    [Inject]
    private IStringLocalizer<IpAccessScreenText> Text { get; set; } = null!;

    /// <summary>The clock to tell whether a list is old.</summary>
    [Inject]
    private TimeProvider Time { get; set; } = null!;

    /// <summary>The guard's options, for how a time is shown.</summary>
    [Inject]
    private IOptions<IpAccessOptions> Options { get; set; } = null!;

    /// <summary>Shows the feedback of a check.</summary>
    [Inject]
    private ToastService Toasts { get; set; } = null!;
}
