/*
 * Settings that Ga4AnalyticsService puts into the request URL and every event's parameters; all
 * must be set.
 */
namespace EVLAREL.ZenneVel.Services.Analytics.Models;

public class Ga4Options
{
    public required string MeasurementId { get; init; }
    public required string ApiSecret { get; init; }
    public required string AppId { get; init; }
    public required string AppName { get; init; }
    public required string AppVersion { get; init; }
}
