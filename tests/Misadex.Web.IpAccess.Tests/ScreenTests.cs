/*
 * Renders each IP access screen and checks that none shows a raw resource key. It also checks that
 * each screen shows one expected phrase.
 */
using Misadex.Application.People;

namespace Misadex.Web.IpAccess.Tests;

public sealed class ScreenTests : Site
{
    [Fact]
    public void EachScreenShowsItsTextsAndNoKey()
    {
        string[] screens =
        [
            Render<IpAccessPolicyPanel>().Markup,
            Render<PersonAddressesView>(parameters => parameters.Add(view => view.People, _ => Task.FromResult<IReadOnlyList<KnownPerson>>([]))).Markup,
            Render<IpListStatusView>().Markup,
            Render<AccessLogView>().Markup,
        ];

        // A raw key would show as one of these prefixes, a dot and a capital letter, such as
        // "Policy.T".
        Assert.All(screens, markup => Assert.DoesNotMatch(@"\b(Policy|People|Lists|Log|Credit|Entries|Form|Verdict|Failure|Changed)\.[A-Z]", markup));
        Assert.Contains("Your address", screens[0]);
        Assert.Contains("Nobody has been given addresses.", screens[1]);
        Assert.Contains("DB-IP", screens[2]);
        Assert.Contains("No request has been turned away.", screens[3]);
    }
}
