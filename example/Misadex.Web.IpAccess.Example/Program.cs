using Microsoft.AspNetCore.HttpOverrides;
using Misadex.IpAccess;
using Misadex.Web.Components;
using Misadex.Web.IpAccess;
using Misadex.Web.IpAccess.Example;

var builder = WebApplication.CreateBuilder(args);
// Serves the libraries' _framework and _content files outside the Development environment too.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization();
builder.Services.AddMisadexComponents();
builder.Services.AddMisadexIpAccess(builder.Configuration);
builder.Services.AddMisadexIpAccessScreens();

var app = builder.Build();
// A request from loopback may name the client in X-Forwarded-For, so that a try can come "from" another address.
app.UseForwardedHeaders(new ForwardedHeadersOptions { ForwardedHeaders = ForwardedHeaders.XForwardedFor });
app.UseMiddleware<IpAccessGuard>();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
