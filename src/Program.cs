/*
 * Process entry point: it exits early if PipeManager reports another instance, otherwise starts
 * Avalonia with the classic desktop lifetime. Any exception from startup is appended to the
 * application's log file and then rethrown.
 */
using System;
using System.IO;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Tools.Managers;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace EVLAREL.ZenneVel;

public sealed class Program
{
    /// <summary>
    /// Creates the log directory first, because File.AppendAllText does not create missing folders.
    /// </summary>
    private static void LogFatalException(Exception ex)
    {
        var paths = new ApplicationPaths();
        var logsFilePath = paths.GetLogsFilePath();
        
        var logDirectory = Path.GetDirectoryName(logsFilePath);
        if (!Directory.Exists(logDirectory))
            Directory.CreateDirectory(logDirectory!);

        // Each entry gets a timestamp and a trailing blank line.
        File.AppendAllText(logsFilePath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] FATAL: {ex}\n\n");
    }

    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            if (!PipeManager.EnsureSingleInstance())
            {
                return;
            }

            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            LogFatalException(ex);
            // Rethrowing keeps the original stack after logging, so the process still fails.
            throw;
        }
    }

    /// <summary>
    /// The default family name refers to the Inter font that WithInterFont makes available.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .UseSkia()
            .UseHarfBuzz()
            .WithInterFont()
            .With(new Avalonia.Media.FontManagerOptions { DefaultFamilyName = "fonts:Inter#Inter" });

}
