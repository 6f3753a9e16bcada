namespace EVLAREL.ZenneVel.Services.Analytics.Interfaces;

public interface IAnalyticsService
{
    /// <summary>The user id sent with the following events; null sends none.</summary>
    void SetUserId(string? userId);

    /// <summary>Starts the session and reports it.</summary>
    Task InitializeAsync();

    /// <summary>Reports the end of the session, blocking for a short while at most.</summary>
    void EndSession();
}
