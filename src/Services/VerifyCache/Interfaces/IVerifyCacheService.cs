namespace EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;

public interface IVerifyCacheService
{
    /// <summary>Null when no cache was written yet.</summary>
    Task<Models.VerifyCache?> GetAsync();

    /// <summary>Changes the cache (a new one when none exists) and saves it.</summary>
    Task UpdateAsync(Action<Models.VerifyCache> update);

    Task SetUpdateAcceptedAsync(bool accepted);

    Task RequestIntegrityCheckAsync();

    /// <summary>Forgets what was known of the old folder and asks for a full check of the new one.</summary>
    Task ResetForNewGameFolderAsync();
}
