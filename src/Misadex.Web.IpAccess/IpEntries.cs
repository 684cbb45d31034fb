using Misadex.IpAccess;

namespace Misadex.Web.IpAccess;

/// <summary>Copies address rows between the list and its edit and save forms.</summary>
internal static class IpEntries {
    /// <summary>Copies the rows for editing; a copy can be edited without changing the list.</summary>
    public static List<IpEntry> ToEdit(IEnumerable<IpEntry> entries) {
        return [.. entries.Select(entry => new IpEntry {
            Ip = entry.Ip,
            Description = entry.Description,
            CreatedBy = entry.CreatedBy,
            Created = entry.Created
        })];
    }

    /// <summary>Copies the rows to save, leaving out the rows that are empty (trailing
    /// blanks the editor leaves behind); a valid row keeps its origin.</summary>
    public static List<IpEntry> ToSave(IEnumerable<IpEntry> rows) {
        return ToEdit(rows.Where(row => !IsEmpty(row)));
    }

    /// <summary>The edited rows as text for a dirty check, ignoring the empty rows and
    /// the surrounding spaces, so a stray blank row does not read as an edit.</summary>
    public static string Signature(IEnumerable<IpEntry> rows) {
        // Record and unit separator control characters keep row and field boundaries distinct, so
        // rows ("a","b c") and ("a b","c") never give the same signature.
        return string.Join('\u001e', rows.Where(row => !IsEmpty(row))
            .Select(row => row.Ip.Trim() + '\u001f' + row.Description.Trim()));
    }

    private static bool IsEmpty(IpEntry row) {
        // A row counts as empty only when both fields are blank; a description without an address
        // is still kept and saved.
        return string.IsNullOrWhiteSpace(row.Ip) && string.IsNullOrWhiteSpace(row.Description);
    }
}
