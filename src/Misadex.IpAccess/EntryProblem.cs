namespace Misadex.IpAccess;

public enum EntryProblemKind { Missing, TooLong, NoAddresses, UnknownPath, ChangedMeanwhile, UnknownCountry, DuplicateAddress }

/// <summary>What is wrong with an address entry or the list it is in. <see cref="Address"/> is the address,
/// the country code for UnknownCountry, and who changed it for ChangedMeanwhile.</summary>
public sealed class EntryProblem(EntryProblemKind kind, string address, string? path = null)
{
    public const int MaxDescription = 200;

    public EntryProblemKind Kind { get; } = kind;
    public string Address { get; } = address;
    public string? Path { get; } = path;
    public IpCountry? SuggestedCountry { get; init; }
}
