using System.IO.Compression;
using System.Net;
using System.Text;

namespace Misadex.IpAccess;

public enum IpListKind { Country, DataCentre, Tor, PrivateRelay }

/// <summary>What is known of one list: its edition, size, when it was downloaded and checked, and its last error.</summary>
public sealed class IpListState
{
    /// <summary>A list not checked for longer than this is old.</summary>
    public static TimeSpan OldAfter { get; } = TimeSpan.FromDays(7);

    public IpListKind Kind { get; set; }

    public string Version { get; set; } = "";

    /// <summary>The Last-Modified of the file kept, sent back as If-Modified-Since.</summary>
    public DateTimeOffset? LastModified { get; set; }

    public long Count { get; set; }
    public DateTime? DownloadedAt { get; set; }
    public DateTime? CheckedAt { get; set; }
    public string LastError { get; set; } = "";
    public bool InUse { get; set; }

    /// <summary>
    /// A list never checked is not old, and the test is strict: checked exactly 7 days ago is not
    /// old, 7 days and a second is.
    /// </summary>
    public bool IsOld(DateTime utcNow) => CheckedAt is DateTime checkedAt && utcNow - checkedAt > OldAfter;
}

/// <summary>The ranges of one list, sorted, each with its value (the country code).</summary>
public sealed class IpRanges
{
    private readonly (UInt128 First, UInt128 Last, string Value)[] ranges;

    /// <summary>The highest last address up to each range; a wide range may hold later ones.</summary>
    private readonly UInt128[] reach;

    private IpRanges(List<(UInt128 First, UInt128 Last, string Value)> parsed)
    {
        ranges = [.. parsed.OrderBy(range => range.First)];
        reach = new UInt128[ranges.Length];
        for (int index = 0; index < ranges.Length; index++)
        {
            // A running maximum of Last. For ranges 1–100, 5–10 and 20–30 it is 100, 100, 100, so
            // address 50 can still be found in the first range.
            reach[index] = UInt128.Max(ranges[index].Last, index > 0 ? reach[index - 1] : UInt128.Zero);
        }
    }

    public int Count => ranges.Length;

    public string? Find(IPAddress address)
    {
        UInt128 number = IpPatterns.ToNumber(address);
        int low = 0, high = ranges.Length - 1;
        while (low <= high)
        {
            int middle = (low + high) / 2;
            if (ranges[middle].First > number)
            {
                high = middle - 1;
            }
            else if (ranges[middle].Last < number)
            {
                low = middle + 1;
            }
            else
            {
                return ranges[middle].Value;
            }
        }
        // The search only looks at one range at each step, so it can miss a wide earlier range
        // that holds the address. This walks back from the last range whose First is not above the
        // address, and stops once reach falls below it, because no earlier range goes that far.
        for (int index = high; index >= 0 && reach[index] >= number; index--)
        {
            if (ranges[index].Last >= number)
            {
                return ranges[index].Value;
            }
        }
        return null;
    }

    /// <summary>Reads a list file in its source's format: the country list as <c>first,last,country</c> lines
    /// (gzip or not), the others as a CIDR pattern or address first on each line.</summary>
    public static IpRanges Parse(IpListKind kind, byte[] file)
    {
        Stream stream = new MemoryStream(file);
        // Gzip files start with the bytes 0x1f 0x8b. Any other file is read as plain text.
        if (file is [0x1f, 0x8b, ..])
        {
            stream = new GZipStream(stream, CompressionMode.Decompress);
        }
        using StreamReader reader = new(stream, Encoding.UTF8);
        List<(UInt128 First, UInt128 Last, string Value)> parsed = [];
        int number = 0;
        for (string? line = reader.ReadLine(); line is not null; line = reader.ReadLine())
        {
            // Blank and comment lines are counted too, so the line number in an error matches the
            // file.
            number++;
            string[] fields = line.Split(',');
            if (line.Trim().Length == 0 || line.StartsWith('#'))
            {
                continue;
            }
            if (kind == IpListKind.Country)
            {
                if (fields.Length < 3 || !IPAddress.TryParse(fields[0], out IPAddress? first) || !IPAddress.TryParse(fields[1], out IPAddress? last))
                {
                    throw new FormatException($"Line {number} is not first,last,country.");
                }
                // Fields past the third are ignored. The country code is trimmed and upper-cased,
                // so " de" is stored as "DE".
                parsed.Add((IpPatterns.ToNumber(first), IpPatterns.ToNumber(last), fields[2].Trim().ToUpperInvariant()));
            }
            else
            {
                // Only the first field is read, and these ranges carry an empty value, so Find
                // gives "" for them rather than null.
                var range = IpPatterns.Range(fields[0], out IpPatternProblem? problem)
                    ?? throw new FormatException($"Line {number}: {IpAccessText.Describe(problem!)}");
                parsed.Add((range.First, range.Last, ""));
            }
        }
        // A file with no ranges throws, so an IpRanges never has a Count of zero.
        return parsed.Count > 0 ? new IpRanges(parsed) : throw new FormatException("The file holds no ranges.");
    }
}
