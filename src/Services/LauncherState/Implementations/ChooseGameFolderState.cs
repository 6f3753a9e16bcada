/*
 * Asks the player for a game folder, saves it, resets the verify cache for the new folder, and
 * moves on to the server check.
 */
using EVLAREL.ZenneVel.Common.Helpers;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>No game folder yet: the player picks one, then it is checked against the file server.</summary>
public class ChooseGameFolderState(IUserSettingsService userSettingsService, IVerifyCacheService verifyCacheService)
    : LauncherStateBase
{
    public override string StateMessage => "Выберите папку для установки игры";

    public override string ActionText => "Выбрать папку";

    public override async Task<Type?> ActAsync()
    {
        var path = await OpenFolderDialogHelper.OpenFolderDialog("Выберите папку для установки игры");
        // A cancelled or empty selection returns null, and the launcher stays in this state.
        if (string.IsNullOrWhiteSpace(path))
            return null;

        userSettingsService.UserSettings.GamePath = path;
        await userSettingsService.SaveSettings();
        // The cache is reset after the new path is saved, so the file list and count from the old
        // folder do not carry over.
        await verifyCacheService.ResetForNewGameFolderAsync();
        return typeof(CheckFileServerStatusState);
    }
}
