// Stand-in for Misadex's UI kit: its service registration.
using Misadex.Web.Components.Dialogues;
using Misadex.Web.Components.Messages;
using Microsoft.Extensions.DependencyInjection;

namespace Misadex.Web.Components;

public static class MisadexComponents
{
    public static IServiceCollection AddMisadexComponents(this IServiceCollection services)
        => services.AddScoped<ToastService>().AddScoped<DialogueService>();
}
