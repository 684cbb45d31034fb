// Stand-in for Misadex's application core: the people of the site.
namespace Misadex.Application.People;

public sealed record PersonIdentity(string Value);

public sealed record KnownPerson(PersonIdentity Identity, string Name);
