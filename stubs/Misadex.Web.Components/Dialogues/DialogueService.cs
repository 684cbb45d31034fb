// Stand-in for Misadex's UI kit: opens a component as a dialogue in the DialogueHost and waits for it to be saved or cancelled.
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Dialogues;

public sealed record DialogueResult<TResult>(bool IsSaved, TResult? Value);

public sealed class DialogueService
{
    private TaskCompletionSource<(bool Saved, object? Value)>? closed;

    /// <summary>The component shown, with its parameters; null when no dialogue is open.</summary>
    public Type? Component { get; private set; }

    public IDictionary<string, object?>? Parameters { get; private set; }

    public event Action? Changed;

    public async Task<DialogueResult<TResult>> OpenAsync<TComponent, TResult>(IDictionary<string, object?> parameters)
        where TComponent : IComponent
    {
        closed = new TaskCompletionSource<(bool Saved, object? Value)>();
        Component = typeof(TComponent);
        Parameters = parameters;
        Changed?.Invoke();
        (bool saved, object? value) = await closed.Task;
        return new DialogueResult<TResult>(saved, saved ? (TResult?)value : default);
    }

    public void Save(object? value) => Close(true, value);

    public void Cancel() => Close(false, null);

    private void Close(bool saved, object? value)
    {
        Component = null;
        Changed?.Invoke();
        closed?.TrySetResult((saved, value));
    }
}
