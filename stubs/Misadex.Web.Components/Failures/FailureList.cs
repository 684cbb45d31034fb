// Stand-in for Misadex's UI kit: failures said in words, from the first failure-text source that knows them.
using Misadex.Application.Failures;
using Misadex.Application.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Misadex.Web.Components.Failures;

public abstract class FailureList : ComponentBase
{
    [Inject] private IEnumerable<IFailureTextFallback> Sources { get; set; } = [];

    [Parameter] public IReadOnlyList<ResultError>? Errors { get; set; }

    protected abstract IEnumerable<ResultError> Shown { get; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (ResultError error in Shown)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "failure");
            builder.AddAttribute(2, "role", "alert");
            builder.AddContent(3, Sources.Select(source => source.TextFor(error)).FirstOrDefault(text => text is not null) ?? error.Code);
            builder.CloseElement();
        }
    }
}

/// <summary>The failure given, or those of the failures that belong to no field.</summary>
public sealed class OperationFailure : FailureList
{
    [Parameter] public ResultError? Error { get; set; }

    protected override IEnumerable<ResultError> Shown => Error is null ? (Errors ?? []).Where(error => error.Field is null) : [Error];
}

/// <summary>The failures that belong to one field.</summary>
public sealed class FieldFailure : FailureList
{
    [Parameter] public string? Field { get; set; }

    protected override IEnumerable<ResultError> Shown => (Errors ?? []).Where(error => error.Field == Field);
}
