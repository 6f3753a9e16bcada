/*
 * Finds a view for a view model by replacing every "ViewModel" in the type's full name with
 * "View". For example, App.ViewModels.MainViewModel becomes App.Views.MainView.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace EVLAREL.ZenneVel.Tools;

public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param == null)
            return null;

        string name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        Type? type = Type.GetType(name);

        if (type != null)
            return (Control)Activator.CreateInstance(type)!;

        return new TextBlock { Text = $"Not Found: {name}" };
    }

    /// <summary>
    /// Every ObservableObject matches, so a missing view shows a "Not Found" text block.
    /// </summary>
    public bool Match(object? data) => data is ObservableObject;
}
