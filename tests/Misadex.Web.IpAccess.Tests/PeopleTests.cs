/*
 * Drives the person-addresses view and its dialogue. The tests add a person with two addresses,
 * edit one address, and remove them. They also cover the refusals when no person is chosen and
 * when the entry is already gone. The dialogue host renders whichever dialogue the view opens, so
 * inputs and Save are found through the host while the table is read from the view.
 */
using Microsoft.Extensions.DependencyInjection;
using Misadex.Application.IpAccess.RemovePersonAddresses;
using Misadex.Application.People;
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Messages;

namespace Misadex.Web.IpAccess.Tests;

public sealed class PeopleTests : Site
{
    private readonly IRenderedComponent<DialogueHost> dialogue;
    private readonly IRenderedComponent<PersonAddressesView> view;

    public PeopleTests()
    {
        dialogue = Render<DialogueHost>();
        // People returns the same two known people for any argument. Path is the part of the site
        // that the addresses are saved for.
        view = Render<PersonAddressesView>(parameters => parameters
            .Add(view => view.Path, "/admin")
            .Add(view => view.People, _ => Task.FromResult<IReadOnlyList<KnownPerson>>([new(new("anna"), "Anna Berg"), new(new("omar"), "Omar Haddad")])));
    }

    /// <summary>
    /// Takes the first button whose text matches exactly.
    /// </summary>
    private void Click(string text) => view.FindAll("button").First(button => button.TextContent == text).Click();

    private void Save() => dialogue.FindAll("button").Single(button => button.TextContent == "Save").Click();

    /// <summary>
    /// Row indexes the dialogue's address inputs in order, so typing into row 0 while editing
    /// replaces the first entry.
    /// </summary>
    private void Type(int row, string ip, string description)
    {
        dialogue.FindAll("input[aria-label='Address or CIDR pattern']")[row].Change(ip);
        dialogue.FindAll("input[aria-label='What it is']")[row].Change(description);
    }

    [Fact]
    public void APersonIsAddedEditedAndRemovedThroughTheDialogue()
    {
        Click("Add a person");
        // The person is chosen by display name through the input that carries a list attribute.
        dialogue.Find("input[list]").Change("Anna Berg");
        Type(0, "192.0.2.10", "home");
        Type(1, "198.51.100.0/24", "office");
        Save();
        view.WaitForAssertion(() => Assert.Contains("192.0.2.10 (home), 198.51.100.0/24 (office)", view.Find("tbody").TextContent));
        // Empty host markup shows that the dialogue closed after saving.
        Assert.Empty(dialogue.Markup.Trim());

        Click("Edit");
        Assert.Contains("The addresses of Anna Berg", dialogue.Markup);
        Type(0, "192.0.2.11", "home");
        Save();
        view.WaitForAssertion(() => Assert.Contains("192.0.2.11 (home), 198.51.100.0/24 (office)", view.Find("tbody").TextContent));
        // The saved entry keeps the Path that the view was given.
        Assert.Equal("/admin", Store.People.Single().Path);

        Click("Remove");
        view.WaitForAssertion(() => Assert.Contains("Nobody has been given addresses.", view.Markup));
        Assert.Equal(
            ["The addresses of Anna Berg were saved.", "The addresses of Anna Berg were saved.", "The addresses of Anna Berg were removed."],
            Services.GetRequiredService<ToastService>().Toasts.Select(toast => toast.Text));
    }

    [Fact]
    public async Task SavingWithoutAPersonAndRemovingWhatIsGoneAreRefused()
    {
        Click("Add a person");
        Type(0, "192.0.2.10", "home");
        Save();
        // Saving without a person keeps the dialogue open and shows an alert there.
        dialogue.WaitForAssertion(() => Assert.Equal("Choose a person.", dialogue.Find("[role=alert]").TextContent));
        dialogue.Find("input[list]").Change("Omar Haddad");
        Save();

        view.WaitForAssertion(() => Assert.Contains("Omar Haddad", view.Markup));
        // The entry is removed without the view knowing, so the view's Remove then acts on an
        // entry that no longer exists and is refused.
        await Services.GetRequiredService<RemovePersonAddresses>().ExecuteAsync(new("omar", "/admin"));
        Click("Remove");
        view.WaitForAssertion(() => Assert.Equal("These addresses are no longer kept.", view.Find("[role=alert]").TextContent));
    }
}
