/*
 * Code-behind for the message dialog view. When the answers list loads, it finds the button
 * generated for the item stored in the Dialog control's Tag, makes it the default button and
 * focuses it.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace EVLAREL.ZenneVel.UI.Dialogs.Messages;

public partial class MessageDialogView : UserControl
{
    public MessageDialogView()
    {
        InitializeComponent();
    }

    // При загрузке ItemsControl устанавливает IsDefault и фокус на кнопку ответа по умолчанию
    private void OnAnswersContainerLoaded(object? sender, RoutedEventArgs e)
    {
        var tag = Dialog.Tag;
        // A null Tag means there is no default answer, so no button is marked or focused.
        if (tag is null)
        {
            return;
        }

        // ContainerFromItem gives null when no container exists for the item, and the pattern
        // check then exits quietly.
        if (((ItemsControl)sender!).ContainerFromItem(tag) is not ContentPresenter presenter)
        {
            return;
        }
        // The first visual child of the item's presenter is taken as the answer button.
        var button = (Button)presenter.GetVisualChildren().First();
        button.IsDefault = true;
        button.Focus(NavigationMethod.Tab);
    }
}
