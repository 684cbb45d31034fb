namespace Misadex.IpAccess;

/// <summary>The guard's settings, from the configuration section <c>IpAccess</c>.</summary>
public sealed class IpAccessOptions
{
    public string ApplicationName { get; set; } = "Misadex";
    public string TimeZoneId { get; set; } = "";

    /// <summary>The parts of the site that have their own address list.</summary>
    public List<string> Paths { get; set; } = [];

    /// <summary>Whether the lists are downloaded, at start-up, once a day and on demand.</summary>
    public bool DownloadLists { get; set; }

    public string CountryListUrl { get; set; } = "";
    public string DataCentreListUrl { get; set; } = "";
    public string TorListUrl { get; set; } = "";
    public string PrivateRelayListUrl { get; set; } = "";

    /// <summary>Where the state file and the downloaded lists are kept.</summary>
    public string DataFolder { get; set; } = "data";
}
