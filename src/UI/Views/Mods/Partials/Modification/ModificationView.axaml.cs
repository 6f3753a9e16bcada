/*
 * Avalonia user control whose only logic is loading its XAML-defined layout.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace EVLAREL.ZenneVel.UI.Views.Mods.Partials.Modification;

public partial class ModificationView : UserControl
{
    public ModificationView()
    {
        // Without this generated loader call, the control would show no content.
        InitializeComponent();
    }
}
