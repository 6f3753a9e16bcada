/*
 * Unlocks developer mode after ten clicks in a row, each no more than two seconds after the
 * previous one. Then it turns the mode on and shows an info dialog.
 */
using EVLAREL.ZenneVel.UI.Dialogs.Messages;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.Tools.Managers;

public partial class DeveloperModeManager : ObservableObject
{
    private const int UNLOCK_CLICK_COUNT = 10;
    private static readonly TimeSpan _clickTimeout = TimeSpan.FromSeconds(2);

    [ObservableProperty]
    public partial bool IsUnlocked { get; private set; }

    [ObservableProperty]
    private bool _isEnabled;

    private DateTime _lastClickTime = DateTime.MinValue;
    private int _clickCount;

    public async Task<bool> RegisterUnlockClick()
    {
        // Once unlocked, further clicks do nothing and return false, so only the unlocking click
        // returns true.
        if (IsUnlocked)
            return false;

        DateTime now = DateTime.UtcNow;

        // A gap longer than the timeout starts the count again at 1. The first call always does
        // this, because _lastClickTime starts at MinValue.
        _clickCount = now - _lastClickTime > _clickTimeout
            ? 1
            : _clickCount + 1;

        _lastClickTime = now;

        if (_clickCount < UNLOCK_CLICK_COUNT)
            return false;

        _clickCount = 0;
        IsUnlocked = true;
        IsEnabled = true;

        await MessageDialogViewModel.ShowInfo("Вы открыли режим разработчика.", "Режим разработчика");

        return true;
    }
}
