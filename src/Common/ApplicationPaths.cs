namespace EVLAREL.ZenneVel.Common;

/// <summary>
/// Where the launcher keeps its own files: an app folder under the user's application-data folder
/// with the log file, the mods and plugins folders and the developer secret file.
/// </summary>
public class ApplicationPaths
{
    public string GetAppFolderPath() =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "EVLAREL Launcher");

    public string GetLogsFilePath() => Path.Combine(GetAppFolderPath(), "logs", "launcher.log");

    public string GetModsFolderPath() => Path.Combine(GetAppFolderPath(), "mods");

    public string GetPluginsFolderPath() => Path.Combine(GetAppFolderPath(), "plugins");

    /// <summary>
    /// Its presence makes the user a developer; it may hold the TEST server's address.
    /// </summary>
    public string GetSecretFilePath() => Path.Combine(GetAppFolderPath(), "secret.cfg");

    public Task InitializeFolders()
    {
        Directory.CreateDirectory(GetAppFolderPath());
        Directory.CreateDirectory(Path.GetDirectoryName(GetLogsFilePath())!);
        Directory.CreateDirectory(GetModsFolderPath());
        Directory.CreateDirectory(GetPluginsFolderPath());
        return Task.CompletedTask;
    }
}
