// Stand-in for Misadex's UI kit: short messages after an action, shown by a ToastHost.
namespace Misadex.Web.Components.Messages;

public enum ToastKind { Success }

public sealed record Toast(ToastKind Kind, string Text);

public sealed class ToastService
{
    private readonly List<Toast> toasts = [];

    public IReadOnlyList<Toast> Toasts => toasts;

    public event Action? Changed;

    public void Show(ToastKind kind, string text)
    {
        toasts.Add(new Toast(kind, text));
        Changed?.Invoke();
    }
}
