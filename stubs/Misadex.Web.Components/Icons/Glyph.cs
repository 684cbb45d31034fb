// Stand-in for Misadex's UI kit: an icon, named by its CSS classes.
namespace Misadex.Web.Components.Icons;

public sealed record Glyph(string Css)
{
    public static Glyph Edit { get; } = new("fas fa-pen");
    public static Glyph Delete { get; } = new("fas fa-trash");
    public static Glyph Add { get; } = new("fas fa-plus");
    public static Glyph NewTab { get; } = new("fas fa-arrow-up-right-from-square");
}
