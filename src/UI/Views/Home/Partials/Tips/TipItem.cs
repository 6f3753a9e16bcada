/*
 * Immutable tip data for display, where HasLink reports whether a non-empty link is present.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.Tips;

public sealed record TipItem(string Category, string Title, string Text, Geometry? Icon, string? Link, string LinkText)
{
    public bool HasLink => !string.IsNullOrEmpty(Link);
}
