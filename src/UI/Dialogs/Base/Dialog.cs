/*
 * Base for dialogs. Each instance owns one DialogWindow whose DataContext is the dialog itself.
 * ShowDialog shows that window and awaits its closing, and subclasses call Close to set the value
 * that ShowDialog returns.
 */
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EVLAREL.ZenneVel.UI.Dialogs.Base;
public abstract partial class Dialog<TOutput> : ObservableValidator
{
    protected TOutput? _dialogResult;
    protected readonly DialogWindow _window = new();

    protected Dialog(string? title = null, bool canForceClose = true, bool canResize = false, double initialWidth = double.NaN, double initialHeight = double.NaN)
    {
        CanForceClose = canForceClose;
        _window.DataContext = this;

        _window.CanResize = canResize;

        _window.Width = initialWidth;
        _window.Height = initialHeight;

        // A NaN size sizes that axis to content. For example, width 400 with a NaN height gives
        // SizeToContent.Height.
        _window.SizeToContent = (double.IsNaN(initialWidth), double.IsNaN(initialHeight)) switch
        {
            (true, true) => SizeToContent.WidthAndHeight,
            (true, false) => SizeToContent.Width,
            (false, true) => SizeToContent.Height,
            _ => SizeToContent.Manual
        };


        Title = title;
    }

    public string? Title
    {
        get => _window.Title;
        set => _window.Title = value;
    }

    public bool IsShown { get; private set; }

    public bool CanForceClose { get; }

    public object? Content { get; private set; }

    public virtual async Task<TOutput?> ShowDialog()
    {
        // Only a classic desktop lifetime is supported; anything else throws.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime app)
            throw new ArgumentNullException(nameof(app), "Не удалось обнаружить основной модуль приложения.");

        IsShown = true;
        _window.Focusable = true;
        Content = GetContent();

        // With no main window the dialog is not modal, and Show does not wait, so the current
        // _dialogResult is returned at once.
        if (app.MainWindow != null)
            await _window.ShowDialog(app.MainWindow);
        else
            _window.Show();

        return _dialogResult;
    }

    protected void Close(TOutput? result)
    {
        // The result is stored before closing so that the awaiting ShowDialog returns it.
        _dialogResult = result;
        _window.Close();
        IsShown = false;
    }

    [RelayCommand]
    protected virtual void ForceClose()
    {
        // _dialogResult is left unchanged, so the caller gets whatever was set before.
        _window.Close();
        IsShown = false;
    }

    protected virtual object? GetContent() => this;
}
