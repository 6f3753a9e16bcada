/*
 * Empty observable base type for view models usable as CurrentView.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.ViewModels;

public class ViewModelBase : ObservableObject
{
}
