// Stand-in for Misadex's UI kit: the columns of a RowList.
using Microsoft.AspNetCore.Components;

namespace Misadex.Web.Components.Tables;

public enum PhoneLayout { Cards }

/// <summary>A column; it adds itself to the RowList around it and renders nothing of its own.</summary>
public abstract class Column<TItem> : ComponentBase
{
    [CascadingParameter] private RowList<TItem> RowList { get; set; } = null!;

    [Parameter] public string? Heading { get; set; }

    [Parameter] public bool Filtered { get; set; } = true;

    // Layout-only options of the kit, accepted and not used here.
    [Parameter] public int Share { get; set; }
    [Parameter] public bool RowOrder { get; set; }

    protected override void OnInitialized() => RowList.Add(this);

    internal abstract RenderFragment Cell(TItem item);

    internal abstract string? TextOf(TItem item);
}

public sealed class LeadColumn<TItem> : Column<TItem>
{
    [Parameter] public Func<TItem, string> Title { get; set; } = item => "";
    [Parameter] public Func<TItem, string?>? Supporting { get; set; }

    internal override RenderFragment Cell(TItem item) => builder =>
    {
        builder.OpenElement(0, "strong");
        builder.AddContent(1, Title(item));
        builder.CloseElement();
        if (Supporting?.Invoke(item) is string supporting)
        {
            builder.OpenElement(2, "small");
            builder.AddContent(3, " " + supporting);
            builder.CloseElement();
        }
    };

    internal override string? TextOf(TItem item) => Title(item);
}

public sealed class TextColumn<TItem> : Column<TItem>
{
    [Parameter] public Func<TItem, string> Value { get; set; } = item => "";

    internal override RenderFragment Cell(TItem item) => builder => builder.AddContent(0, Value(item));

    internal override string? TextOf(TItem item) => Value(item);
}

public class TemplateColumn<TItem> : Column<TItem>
{
    [Parameter] public RenderFragment<TItem>? ChildContent { get; set; }
    [Parameter] public Func<TItem, string?>? FilterText { get; set; }

    internal override RenderFragment Cell(TItem item) => builder => builder.AddContent(0, ChildContent, item);

    internal override string? TextOf(TItem item) => FilterText?.Invoke(item);
}

/// <summary>The row's buttons; never searched.</summary>
public sealed class ActionsColumn<TItem> : TemplateColumn<TItem>;
