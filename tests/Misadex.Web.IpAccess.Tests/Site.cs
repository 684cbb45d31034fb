/*
 * Builds the test services from the example's appsettings.json, with the data folder replaced by a
 * new temporary one. It can also send every list URL to a local server and copy in the sample list
 * files. Tests reach the store and a fixed visiting HTTP context through the protected members.
 * ServeListsAsync starts the local file server that list tests point at.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Misadex.IpAccess;
using Misadex.Web.Components;
using Misadex.Web.IpAccess;

namespace Misadex.Web.IpAccess.Tests;

/// <summary>The services as the example registers them, from its appsettings.json, over a data folder of the test's own.</summary>
public abstract class Site : BunitContext
{
    /// <summary>
    /// Each test instance gets its own new temporary folder, so stores never share data.
    /// </summary>
    protected readonly string Folder = Directory.CreateTempSubdirectory("ip-access-").FullName;
    /// <summary>
    /// The visitor that screens and saves see through IHttpContextAccessor. Tests may change its
    /// address.
    /// </summary>
    protected readonly DefaultHttpContext Visit = new() { Connection = { RemoteIpAddress = IPAddress.Parse("203.0.113.250") } };

    /// <param name="sampleLists">Whether the data folder holds the sample lists, as a check leaves them.</param>
    protected Site(bool sampleLists = true, string? listServer = null, bool downloadLists = true)
    {
        IConfigurationRoot file = new ConfigurationBuilder().AddJsonFile(Path.GetFullPath("appsettings.json")).Build();
        Dictionary<string, string?> settings = new() { ["IpAccess:DataFolder"] = Folder, ["IpAccess:DownloadLists"] = $"{downloadLists}" };
        // Only settings whose key ends in ListUrl are treated as list addresses.
        foreach (IConfigurationSection url in file.GetSection("IpAccess").GetChildren().Where(setting => setting.Key.EndsWith("ListUrl")))
        {
            settings[url.Path] = listServer + new Uri(url.Value!).AbsolutePath;
            if (sampleLists)
            {
                // The copy is named after the setting, so a key FooListUrl is saved as Foo.list.
                File.Copy(Path.Combine("ip-lists", Path.GetFileName(url.Value!)), Path.Combine(Folder, url.Key.Replace("ListUrl", ".list")));
            }
        }
        // The in-memory settings are added after the file, so they override it.
        IConfiguration configuration = new ConfigurationBuilder().AddConfiguration(file).AddInMemoryCollection(settings).Build();

        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        Services.AddLocalization();
        Services.AddMisadexComponents();
        Services.AddMisadexIpAccess(configuration);
        Services.AddMisadexIpAccessScreens();
        Services.AddSingleton<IHttpContextAccessor>(new HttpContextAccessorStandIn { HttpContext = Visit });
    }

    protected IpAccessStore Store => Services.GetRequiredService<IpAccessStore>();

    /// <summary>Serves the sample lists on loopback, as the list stand-in does.</summary>
    protected static async Task<WebApplication> ServeListsAsync()
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        // Port 0 lets the operating system choose a free port. The bound URL can be read from Urls
        // once the server has started.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        WebApplication lists = builder.Build();
        // ServeUnknownFileTypes lets list files without a known content type be served as well.
        lists.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath("ip-lists")), ServeUnknownFileTypes = true });
        await lists.StartAsync();
        return lists;
    }

    private sealed class HttpContextAccessorStandIn : IHttpContextAccessor
    {
        public HttpContext? HttpContext { get; set; }
    }
}
