using Misadex.Application.IpAccess.ListPersonAddresses;
using Misadex.Application.IpAccess.RemovePersonAddresses;
using Misadex.Application.People;
using Misadex.Application.Results;
using Misadex.IpAccess;
using Misadex.Web.Components.Controls;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Icons;
using Misadex.Web.Components.Messages;
using Misadex.Web.Components.Tables;
using Misadex.Web.IpAccess.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;

namespace Misadex.Web.IpAccess;

/// <summary>
/// IP access' person addresses list — the people who have been given client addresses, whether they
/// may only connect from them, the addresses with their descriptions and the last change. Edit and Add
/// both open <see cref="PersonAddressesForm"/> as a <see cref="DialogueService"/> dialogue; Remove drops
/// the person from the access list. Loading and removing are local <c>ExecuteAsync</c> calls on the
/// DI-registered use cases — <see cref="ListPersonAddresses"/> and <see cref="RemovePersonAddresses"/>;
/// a failure is shown above the panel.
/// </summary>
public sealed partial class PersonAddressesView : ComponentBase
{
    private List<PersonAddresses>? rows;
    private ResultError? failure;
    private bool busy;

    /// <summary>Loads the known people; those not yet in the access list are offered when a person is added.</summary>
    [Parameter] [EditorRequired] public Func<CancellationToken, Task<IReadOnlyList<KnownPerson>>>? People { get; set; }

    /// <summary>The access-list path whose people are being managed.</summary>
    [Parameter] public string? Path { get; set; }

    /// <summary>The icon ahead of the panel heading (forwarded to the Panel).</summary>
    [Parameter] public Glyph? Glyph { get; set; }

    /// <summary>The heading level of the panel title (forwarded to the Panel); 2 by default.</summary>
    [Parameter] public int Level { get; set; } = 2;

    [Inject] private ListPersonAddresses List { get; set; } = null!;
    [Inject] private RemovePersonAddresses Remove { get; set; } = null!;
    [Inject] private IStringLocalizer<IpAccessScreenText> Text { get; set; } = null!;
    [Inject] private IOptions<IpAccessOptions> Options { get; set; } = null!;
    [Inject] private ToastService Toasts { get; set; } = null!;
    [Inject] private DialogueService Dialogues { get; set; } = null!;

    protected override Task OnInitializedAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        Result<ListPersonAddressesOutput> outcome = await List.ExecuteAsync(CancellationToken.None);
        if (!outcome.IsSuccess)
            {
            // Clearing rows on failure keeps stale entries from showing next to the error.
            failure = outcome.Error;
            rows = null;
            return;
            }

        // Sorts by display name, ignoring case in the current culture; unnamed people sort under
        // their identifier, because NameOf falls back to it.
        rows = [.. outcome.Value.People.OrderBy(NameOf, StringComparer.CurrentCultureIgnoreCase)];
    }

    private static string NameOf(PersonAddresses person)
        => string.IsNullOrWhiteSpace(person.Name) ? person.Person : person.Name;

    private static string Addresses(PersonAddresses person)
        => string.Join(", ", person.Entries.Select(
            entry => string.IsNullOrWhiteSpace(entry.Description) ? entry.Ip : $"{entry.Ip} ({entry.Description})"));

    /// <summary>
    /// Without a recorded author, only the formatted time is shown.
    /// </summary>
    private string Changed(PersonAddresses person)
        => string.IsNullOrWhiteSpace(person.ChangedBy)
            ? IpAccessDisplay.Time(person.ChangedAt, Options.Value)
            : Text["Changed.By", IpAccessDisplay.Time(person.ChangedAt, Options.Value), person.ChangedBy];

    private async Task AddAsync()
    {
        failure = null;
        busy = true;
        IReadOnlyList<KnownPerson> people;
        try
        {
            // People is marked as required; busy is cleared even if the loader throws, and the
            // exception still propagates.
            people = await People!(CancellationToken.None);
        }
        finally
        {
            busy = false;
        }

        // Identities already in the list, compared ordinally; when loading failed, rows is null,
        // so every known person is offered.
        HashSet<string> kept = rows?.Select(row => row.Person).ToHashSet(StringComparer.Ordinal) ?? [];
        await OpenAsync(new Dictionary<string, object?>
            {
            ["People"] = people.Where(person => !kept.Contains(person.Identity.Value)).ToList(),
            ["Path"] = Path,
            });
    }

    private Task EditAsync(PersonAddresses person)
    {
        failure = null;
        return OpenAsync(new Dictionary<string, object?>
            {
            ["Editing"] = person.Copy(),
            ["Path"] = Path,
            });
    }

    private async Task OpenAsync(Dictionary<string, object?> parameters)
    {
        DialogueResult<string> result = await Dialogues.OpenAsync<PersonAddressesForm, string>(parameters);
        if (result.IsSaved)
            {
            // Reloads only when the dialogue was saved, so a cancelled dialogue leaves the list as
            // it was; the reload runs before the toast.
            await LoadAsync();
            Toasts.Show(ToastKind.Success, Text["People.Saved", result.Value!]);
            }
    }

    private async Task RemoveAsync(PersonAddresses person)
    {
        failure = null;
        busy = true;
        try
        {
            Result outcome = await Remove.ExecuteAsync(
                new RemovePersonAddressesInput(person.Person, Path!), CancellationToken.None);
            if (!outcome.IsSuccess)
                {
                failure = outcome.Error;
                // A failed removal keeps the current rows; the finally block still clears busy.
                return;
                }

            await LoadAsync();
            // The name comes from the row passed in, which may no longer be in the reloaded list.
            Toasts.Show(ToastKind.Success, Text["People.Removed", NameOf(person)]);
        }
        finally
        {
            busy = false;
        }
    }
}
