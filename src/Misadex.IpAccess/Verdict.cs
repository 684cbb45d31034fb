/*
 * Outcomes of an access check; saving accepts only Allowed.
 */
namespace Misadex.IpAccess;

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
