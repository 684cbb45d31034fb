/*
 * Builds the coded failures that the use cases return, and checks lists of address entries: each
 * entry's pattern, its description, and whether its range was given before. Stamp then marks new
 * entries with who added them and when.
 */
using Misadex.Application.Results;

namespace Misadex.IpAccess;

/// <summary>The failures the use cases return, with the codes and arguments the screens' failure words read.</summary>
internal static class IpAccessErrors
{
    /// <summary>
    /// Each code gets the "IpAccess." prefix. Argument names must differ, because ToDictionary
    /// throws on a repeated key.
    /// </summary>
    public static ResultError Of(string code, string? field, params (string Name, object? Value)[] arguments)
        => new($"IpAccess.{code}", field, arguments.ToDictionary(argument => argument.Name, argument => argument.Value));

    /// <summary>What is wrong with address entries: each pattern, each description, and each address given twice.</summary>
    public static IEnumerable<ResultError> OfEntries(IEnumerable<IpEntry> entries, string field, string? path)
    {
        HashSet<(UInt128, UInt128)> seen = [];
        foreach (IpEntry entry in entries)
        {
            var range = IpPatterns.Range(entry.Ip, out IpPatternProblem? problem);
            if (problem is not null)
            {
                yield return Of("NotAPattern", field, ("problem", problem.Kind), ("address", entry.Ip), ("suggestion", problem.Suggestion), ("maxPrefix", problem.MaxPrefix), ("path", path));
            }
            else if (!seen.Add(range!.Value))
            {
                yield return Of("Duplicate", field, ("address", entry.Ip), ("path", path));
            }
            // This is checked apart from the pattern, so one entry can yield both a pattern
            // failure and a description failure.
            if (string.IsNullOrWhiteSpace(entry.Description))
            {
                yield return Of("NoDescription", field, ("address", entry.Ip), ("path", path));
            }
            else if (entry.Description.Length > EntryProblem.MaxDescription)
            {
                yield return Of("DescriptionTooLong", field, ("address", entry.Ip), ("path", path));
            }
        }
    }

    public static void Stamp(IEnumerable<IpEntry> entries, string? user, DateTime now)
    {
        // Entries that already have a Created time keep their first creator when a list is saved
        // again. Entries are changed in place.
        foreach (IpEntry entry in entries.Where(entry => entry.Created is null))
        {
            entry.CreatedBy = user;
            entry.Created = now;
        }
    }
}
