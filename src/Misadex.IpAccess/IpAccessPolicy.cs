namespace Misadex.IpAccess;

/// <summary>Who may reach the site: by country when geo-fencing is on, by address, and by address for each part of the site.</summary>
public sealed class IpAccessPolicy
{
    public bool GeoFencingEnabled { get; set; }
    public List<string> AllowedCountries { get; set; } = [];
    public List<IpEntry> AllowedAddresses { get; set; } = [];
    public Dictionary<string, List<IpEntry>> PathAddresses { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public string? ChangedBy { get; set; }
    public DateTime? ChangedAt { get; set; }
}

public sealed record IpEntry
{
    public string Ip { get; set; } = "";
    public string Description { get; set; } = "";
    public string? CreatedBy { get; set; }
    public DateTime? Created { get; set; }
}

/// <summary>The client addresses given to one person, for the part of the site at <see cref="Path"/>.</summary>
public sealed class PersonAddresses
{
    /// <summary>The person's identity, as the signed-in user's name.</summary>
    public string Person { get; set; } = "";
    public string Name { get; set; } = "";
    public string Path { get; set; } = "/";
    public bool OnlyFromTheseAddresses { get; set; }
    public List<IpEntry> Entries { get; set; } = [];
    public string? ChangedBy { get; set; }
    public DateTime? ChangedAt { get; set; }

    public PersonAddresses Copy() => new()
    {
        Person = Person,
        Name = Name,
        Path = Path,
        OnlyFromTheseAddresses = OnlyFromTheseAddresses,
        Entries = [.. Entries.Select(entry => entry with { })],
        ChangedBy = ChangedBy,
        ChangedAt = ChangedAt,
    };
}

public sealed record BlockedRequest(DateTime At, string Ip, string Verdict, string Country, string Path, string User);

/// <summary>The iCloud Private Relay requests of one day (yyyy-MM-dd, UTC).</summary>
public sealed class PrivateRelayDay
{
    public string Day { get; set; } = "";
    public long Requests { get; set; }
    public HashSet<string> Addresses { get; set; } = [];
}
