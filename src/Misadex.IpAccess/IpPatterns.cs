/*
 * Parses addresses and CIDR patterns into inclusive ranges of 128-bit numbers. IPv4 is placed in
 * the mapped IPv6 space, so both families fall on one number line. Range checks the text and
 * explains a rejection with an IpPatternProblem. Covers parses each entry again and tests an
 * address against it.
 */
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace Misadex.IpAccess;

public enum IpPatternProblemKind { NotAnAddress, PrefixTooLong, HostBitsSet }

/// <summary>Why a text is not an address or CIDR pattern.</summary>
public sealed class IpPatternProblem(IpPatternProblemKind kind, string address, string? suggestion = null, int? maxPrefix = null)
{
    public IpPatternProblemKind Kind { get; } = kind;
    public string Address { get; } = address;

    public string? Suggestion { get; } = suggestion;

    public int? MaxPrefix { get; } = maxPrefix;
}

/// <summary>Addresses and CIDR patterns as ranges of 128-bit numbers, IPv4 as mapped IPv6.</summary>
public static class IpPatterns
{
    public static UInt128 ToNumber(IPAddress address)
    {
        Span<byte> bytes = stackalloc byte[16];
        // MapToIPv6 turns IPv4 into ::ffff:a.b.c.d. Reading big-endian keeps numeric order the
        // same as address order.
        address.MapToIPv6().TryWriteBytes(bytes, out _);
        return BinaryPrimitives.ReadUInt128BigEndian(bytes);
    }

    /// <summary>The range an address or CIDR pattern covers; null, with the problem, when it is neither.</summary>
    public static (UInt128 First, UInt128 Last)? Range(string text, out IpPatternProblem? problem)
    {
        problem = null;
        text = text.Trim();
        string[] parts = text.Split('/');
        int prefix = 0;
        // IPAddress.TryParse takes "10" or "10.1" as addresses: ask for four parts or a colon.
        if (parts.Length > 2 || !(parts[0].Contains(':') || parts[0].Split('.').Length == 4)
            || !IPAddress.TryParse(parts[0], out IPAddress? address)
            || (parts.Length == 2 && !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out prefix)))
        {
            problem = new IpPatternProblem(IpPatternProblemKind.NotAnAddress, text);
            return null;
        }

        bool v4 = address.AddressFamily == AddressFamily.InterNetwork;
        int maxPrefix = v4 ? 32 : 128;
        // A bare address gets the full-length prefix, so it covers that one address.
        prefix = parts.Length == 2 ? prefix : maxPrefix;
        if (prefix > maxPrefix)
        {
            problem = new IpPatternProblem(IpPatternProblemKind.PrefixTooLong, text, maxPrefix: maxPrefix);
            return null;
        }

        // IPv4 prefixes count from bit 96 of the mapped number. For /24, bits is 120 and the host
        // mask is MaxValue >> 120, which is the low 8 bits.
        int bits = prefix + (v4 ? 96 : 0);
        // A shift by 128 would not clear the mask, because shift counts wrap at the type's width.
        UInt128 hosts = bits == 128 ? UInt128.Zero : UInt128.MaxValue >> bits;
        UInt128 first = ToNumber(address);
        if ((first & hosts) != 0)
        {
            byte[] network = new byte[16];
            BinaryPrimitives.WriteUInt128BigEndian(network, first & ~hosts);
            // Mapped back to IPv4 so the suggestion is written in the family that was typed.
            IPAddress suggestion = v4 ? new IPAddress(network).MapToIPv4() : new IPAddress(network);
            problem = new IpPatternProblem(IpPatternProblemKind.HostBitsSet, text, suggestion: $"{suggestion}/{prefix}");
            return null;
        }
        return (first, first | hosts);
    }

    public static bool Covers(IEnumerable<IpEntry> entries, IPAddress address)
    {
        UInt128 number = ToNumber(address);
        // An entry that does not parse covers nothing.
        return entries.Any(entry => Range(entry.Ip, out _) is { } range && range.First <= number && number <= range.Last);
    }
}
