/*
 * Starts the game's executable from the game folder with connection arguments built from the
 * server, nickname, optional password and plugins. Off Windows, it first adds the owner's execute
 * bit. The returned task is already complete once the process has started.
 */
using System.Diagnostics;
using EVLAREL.ZenneVel.Services.GameDeployment.Interfaces;

namespace EVLAREL.ZenneVel.Services.GameDeployment.Implementations;

public class GameLauncherService : IGameLauncherService
{
    private const string GameExecutable = "gta_sa";

    /// <summary>Arguments: -c -h ip -p port -n nick [-z password] [-plugins a,b].</summary>
    public Task StartGame(string ip, string port, string nickName, string gamePath, string[] plugins, string? password)
    {
        var executable = Path.Combine(gamePath, GameExecutable);
        // A file downloaded alone (an update) has lost its executable bit.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(executable, File.GetUnixFileMode(executable) | UnixFileMode.UserExecute);

        // Each list item is passed as its own argument, so spaces in the nickname or password need
        // no quoting.
        List<string> arguments = ["-c", "-h", ip, "-p", port, "-n", nickName];
        if (password != null)
            arguments.AddRange(["-z", password]);
        // For example, plugins ["cef", "x"] become "-plugins cef,x".
        if (plugins.Length > 0)
            arguments.AddRange(["-plugins", string.Join(',', plugins)]);

        // Disposing the Process object only releases the handle; the game keeps running.
        using var process = Process.Start(new ProcessStartInfo(executable, arguments) { WorkingDirectory = gamePath })
            ?? throw new InvalidOperationException("Процесс игры не запустился");
        return Task.CompletedTask;
    }
}
