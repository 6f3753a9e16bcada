namespace EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

public interface ICefAssetsService
{
    /// <summary>Downloads the CEF plugin's assets and puts them into &lt;plugins folder&gt;/cef/.</summary>
    Task InstallAsync(Action<string, double>? progress, CancellationToken cancellationToken);
}
