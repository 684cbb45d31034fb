namespace Misadex.IpAccess;

/// <summary>The guard's settings, from the configuration section <c>IpAccess</c>.</summary>
public sealed class IpAccessOptions
{
    public string ApplicationName { get; set; } = "Misadex";
    public string TimeZoneId { get; set; } = "";

    /// <summary>The parts of the site that have their own address list.</summary>
    public List<string> Paths { get; set; } = [];

    public bool DownloadLists { get; set; }

    public string CountryListUrl { get; set; } = "";
    public string DataCentreListUrl { get; set; } = "";
    public string TorListUrl { get; set; } = "";
    public string PrivateRelayListUrl { get; set; } = "";

    public string DataFolder { get; set; } = "data";
}
