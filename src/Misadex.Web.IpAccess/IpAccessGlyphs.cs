/*
 * Picks the icon shown for each reason a request was turned away, and holds every icon the address
 * screens use, each built once from its icon class names. Of maps each named verdict to one of
 * these properties and falls back to Unrecognised for any other value. The request log also shows
 * Unrecognised when a stored reason is not a known verdict.
 */
namespace Misadex.Web.IpAccess;

using System.Collections.Generic;
using Misadex.IpAccess;
using Misadex.Web.Components.Icons;

/// <summary>
/// The glyphs this website's screens use.
/// </summary>
internal static class IpAccessGlyphs
{
    /// <summary>The glyph for why a request was turned away.</summary>
    public static Glyph Of(Verdict verdict) => verdict switch
    {
        Verdict.NotOnTheList => NotAnApprovedAddress,
        Verdict.CountryNotAllowed => CountryNotAllowed,
        Verdict.CountryUnknown => CountryUnknown,
        Verdict.VpnOrDataCentre => VpnOrDataCentre,
        Verdict.Tor => Tor,
        Verdict.CannotVerify => CannotCheck,
        Verdict.WrongPath => NotAnAddressForThisPath,
        _ => Unrecognised,
    };

    /// <summary>
    /// These four mark screen states rather than verdicts, so Of never returns them.
    /// </summary>
    public static Glyph OnlyFromThese { get; } = new("fas fa-user-lock");
    public static Glyph NotInUse { get; } = new("fas fa-plug-circle-xmark");
    public static Glyph Old { get; } = new("fas fa-hourglass-end");
    public static Glyph CheckNow { get; } = new("fas fa-arrows-rotate");

    /// <summary>
    /// This carries the same icon classes as OnlyFromThese, so both look alike on screen.
    /// </summary>
    public static Glyph NotAnApprovedAddress { get; } = new("fas fa-user-lock");
    public static Glyph CountryNotAllowed { get; } = new("fas fa-earth-europe");
    public static Glyph CountryUnknown { get; } = new("fas fa-circle-question");
    public static Glyph VpnOrDataCentre { get; } = new("fas fa-server");
    public static Glyph Tor { get; } = new("fas fa-user-secret");
    public static Glyph CannotCheck { get; } = new("fas fa-hourglass-half");
    public static Glyph NotAnAddressForThisPath { get; } = new("fas fa-door-closed");
    public static Glyph Unrecognised { get; } = new("fas fa-ban");

    /// <summary>
    /// Static initialisers run in the order they are written, so this list has to stay below the
    /// twelve properties it collects. Placed above them, it would capture them before they are set.
    /// </summary>
    internal static IReadOnlyList<Glyph> All { get; } = [

            OnlyFromThese,
            NotInUse, 
            Old, 
            CheckNow, 
            NotAnApprovedAddress, 
            CountryNotAllowed, 
            CountryUnknown, 
            VpnOrDataCentre, 
            Tor, 
            CannotCheck, 
            NotAnAddressForThisPath, 
            Unrecognised];
}
