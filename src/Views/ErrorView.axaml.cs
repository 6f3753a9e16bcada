/*
 * Avalonia window holding an optional message string, set only through the second constructor or
 * directly.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;

namespace EVLAREL.ZenneVel.Views;

public partial class ErrorView : Window
{
    public ErrorView()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Chaining to this() runs InitializeComponent first, so the layout is loaded before Message is
    /// assigned.
    /// </summary>
    public ErrorView(String message) : this()
    {
        Message = message;
    }
    /// <summary>
    /// Stays null when the parameterless constructor is used.
    /// </summary>
    public string? Message { get; set; }
}
