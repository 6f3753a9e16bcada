/*
 * A variant of the file check that the player starts explicitly. It hashes every file regardless
 * of whether a full check was requested.
 */
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;
using EVLAREL.ZenneVel.Services.Manifest.Interfaces;
using EVLAREL.ZenneVel.Services.UserSettings.Interfaces;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations;

/// <summary>The player's integrity check: CheckingFilesState that always compares every file's hash.</summary>
public class CheckingGameIntegrityState(
    IManifestService manifestService,
    IGameCheckerService gameCheckerService,
    IVerifyCacheService verifyCacheService,
    IUserSettingsService userSettingsService)
    : CheckingFilesState(manifestService, gameCheckerService, verifyCacheService, userSettingsService)
{
    public override string StateMessage => "Проверка целостности файлов";

    /// <summary>
    /// Returns true for any request, so the size-only quick check is never used here.
    /// </summary>
    protected override bool IsFullCheck(bool isRequested) => true;
}
