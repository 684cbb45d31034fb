using System.Net;
using System.Text.Json;
using Microsoft.Extensions.Options;

namespace Misadex.IpAccess;

/// <summary>Everything the guard keeps: the policy, the people's addresses, the turned-away requests, the
/// private relay days and the lists. Kept in DataFolder as one JSON state file and each list's last file.</summary>
public sealed class IpAccessStore
{
    public const int KeptRequests = 1000;
    public const int KeptRelayDays = 90;

    private readonly Lock gate = new();
    private readonly string folder;
    private readonly State state = new();
    private readonly Dictionary<IpListKind, IpRanges> lists = [];

    public IpAccessStore(IOptions<IpAccessOptions> options)
    {
        folder = Directory.CreateDirectory(options.Value.DataFolder).FullName;
        if (File.Exists(StateFile))
        {
            state = JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile))!;
        }
        foreach (IpListKind kind in Enum.GetValues<IpListKind>().Where(kind => !state.Lists.Exists(list => list.Kind == kind)))
        {
            state.Lists.Add(new IpListState { Kind = kind });
        }
        foreach (IpListKind kind in Enum.GetValues<IpListKind>().Where(kind => File.Exists(ListFile(kind))))
        {
            lists[kind] = IpRanges.Parse(kind, File.ReadAllBytes(ListFile(kind)));
        }
    }

    public IpAccessPolicy Policy => Read(() => state.Policy);

    public IReadOnlyList<PersonAddresses> People => Read(() => state.People.ToList());

    public void Save(IpAccessPolicy policy) => Change(() => state.Policy = policy);

    /// <summary>Keeps the record, in place of the person's record for the same path.</summary>
    public void Save(PersonAddresses person) => Change(() =>
    {
        Remove(person.Person, person.Path);
        state.People.Add(person);
    });

    /// <summary>Drops the person's record for the path; false when there is none.</summary>
    public bool Remove(string person, string path)
    {
        bool removed = false;
        Change(() => removed = state.People.RemoveAll(
            kept => kept.Person == person && string.Equals(kept.Path, path, StringComparison.OrdinalIgnoreCase)) > 0);
        return removed;
    }

    public IReadOnlyList<BlockedRequest> Blocked(int limit) => Read(() => Enumerable.Reverse(state.Blocked).Take(limit).ToList());

    /// <summary>The days since the one given (yyyy-MM-dd), the newest first.</summary>
    public IReadOnlyList<PrivateRelayDay> PrivateRelayDays(string since)
        => Read(() => Enumerable.Reverse(state.PrivateRelayDays).Where(day => string.CompareOrdinal(day.Day, since) >= 0).ToList());

    public void Record(BlockedRequest request) => Change(() =>
    {
        state.Blocked.Add(request);
        state.Blocked.RemoveRange(0, Math.Max(0, state.Blocked.Count - KeptRequests));
    });

    /// <summary>Counts a request into its day when it comes from a private relay address.</summary>
    public void CountPrivateRelay(IPAddress address, DateTime utcNow)
    {
        string today = utcNow.ToString("yyyy-MM-dd");
        if (Find(IpListKind.PrivateRelay, address) is not null)
        {
            Change(() =>
            {
                if (state.PrivateRelayDays.LastOrDefault() is not { } day || day.Day != today)
                {
                    state.PrivateRelayDays.Add(day = new PrivateRelayDay { Day = today });
                    state.PrivateRelayDays.RemoveRange(0, Math.Max(0, state.PrivateRelayDays.Count - KeptRelayDays));
                }
                day.Requests++;
                day.Addresses.Add(address.ToString());
            });
        }
    }

    /// <summary>The four lists; the first three are in use while geo-fencing is on, the private relay list always.</summary>
    public IReadOnlyList<IpListState> Lists() => Read(() =>
    {
        state.Lists.ForEach(list => list.InUse = list.Kind == IpListKind.PrivateRelay || state.Policy.GeoFencingEnabled);
        return state.Lists.OrderBy(list => list.Kind).ToList();
    });

    public void Keep(IpListKind kind, byte[] file, IpRanges ranges) => Change(() =>
    {
        File.WriteAllBytes(ListFile(kind), file);
        lists[kind] = ranges;
    });

    public void Checked() => Change(() => { });

    /// <summary>The list's value for the address (the country code for the country list); null when it is not on it,
    /// or the list is not loaded.</summary>
    public string? Find(IpListKind kind, IPAddress address) => Read(() => lists.GetValueOrDefault(kind)?.Find(address));

    public Verdict VerdictOf(IpAccessPolicy policy, IPAddress? address, string path, string? user)
    {
        if (address is null)
        {
            return Verdict.CannotVerify;
        }
        List<PersonAddresses> own = [.. People.Where(person => user is not null && person.Person == user && IsUnder(path, person.Path))];
        if (own.Any(person => person.OnlyFromTheseAddresses && !IpPatterns.Covers(person.Entries, address)))
        {
            return Verdict.NotOnTheList;
        }
        if (IpPatterns.Covers(policy.AllowedAddresses, address) || own.Any(person => IpPatterns.Covers(person.Entries, address)))
        {
            return Verdict.Allowed;
        }
        var pathLists = policy.PathAddresses.Where(list => list.Value.Count > 0).ToList();
        if (pathLists.Where(list => IsUnder(path, list.Key)).ToList() is { Count: > 0 } ofThisPath)
        {
            return ofThisPath.Any(list => IpPatterns.Covers(list.Value, address)) ? Verdict.Allowed
                : pathLists.Any(list => IpPatterns.Covers(list.Value, address)) ? Verdict.WrongPath
                : Verdict.NotOnTheList;
        }
        return !policy.GeoFencingEnabled ? Verdict.Allowed
            : !Read(() => lists.ContainsKey(IpListKind.Country)) ? Verdict.CannotVerify
            : Find(IpListKind.Tor, address) is not null ? Verdict.Tor
            : Find(IpListKind.DataCentre, address) is not null ? Verdict.VpnOrDataCentre
            : Find(IpListKind.Country, address) is not string country ? Verdict.CountryUnknown
            : policy.AllowedCountries.Contains(country, StringComparer.OrdinalIgnoreCase) ? Verdict.Allowed
            : Verdict.CountryNotAllowed;
    }

    /// <summary>Whether the request path is the part of the site at <paramref name="part"/>, or under it.</summary>
    private static bool IsUnder(string path, string part)
    {
        string root = part.TrimEnd('/');
        return path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
    }

    private string StateFile => Path.Combine(folder, "ip-access.json");

    private string ListFile(IpListKind kind) => Path.Combine(folder, $"{kind}.list");

    private T Read<T>(Func<T> read)
    {
        lock (gate)
        {
            return read();
        }
    }

    private void Change(Action change) => Read(() =>
    {
        change();
        File.WriteAllText(StateFile, JsonSerializer.Serialize(state));
        return 0;
    });

    private sealed class State
    {
        public IpAccessPolicy Policy { get; set; } = new();
        public List<PersonAddresses> People { get; set; } = [];
        public List<BlockedRequest> Blocked { get; set; } = [];
        public List<PrivateRelayDay> PrivateRelayDays { get; set; } = [];
        public List<IpListState> Lists { get; set; } = [];
    }
}
