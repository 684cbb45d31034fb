namespace Misadex.Web.IpAccess.Localization;

/// <summary>Names the screens' texts, <c>IpAccessScreenText.resx</c> beside it.</summary>
public sealed class IpAccessScreenText;
