namespace Misadex.IpAccess;

/// <summary>What the guard decides for a request.</summary>
public enum Verdict
{
    Allowed,
    NotOnTheList,
    CountryNotAllowed,
    CountryUnknown,
    VpnOrDataCentre,
    Tor,
    CannotVerify,
    WrongPath,
}
