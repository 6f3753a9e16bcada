using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Home.Partials.LaunchBar;

/// <summary>
/// Нижняя панель запуска: текущий сервер, состояние, кнопка запуска.
/// </summary>
public partial class LaunchBarView : UserControl
{
    public LaunchBarView()
    {
        // Loads the XAML markup; named controls and bindings exist only after this call.
        InitializeComponent();
    }
}
