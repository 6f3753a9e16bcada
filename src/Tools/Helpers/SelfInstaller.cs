/*
 * Copies the running launcher executable into the app folder and, once, puts a desktop shortcut to
 * that copy, recording in the verify cache that the shortcut was made. Any exception is logged
 * with its message and swallowed, so the caller continues even if copying or shortcut creation
 * fails.
 */
using System.Diagnostics;
using EVLAREL.ZenneVel.Common;
using EVLAREL.ZenneVel.Services.VerifyCache.Interfaces;
using Microsoft.Extensions.Logging;

namespace EVLAREL.ZenneVel.Tools.Helpers
{
    public static class SelfInstaller
    {
        public static async Task EnsureInstalled(IVerifyCacheService verifyCacheService, ILogger logger)
        {
            try
            {
                var paths = new ApplicationPaths();
                var currentPath = Process.GetCurrentProcess().MainModule.FileName;
                var folderPath = paths.GetAppFolderPath();

                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);

                var targetPath = Path.Combine(folderPath, Path.GetFileName(currentPath));

                // When the launcher already runs from the target path, nothing else happens,
                // including no shortcut check.
                if (Path.GetFullPath(currentPath) == Path.GetFullPath(targetPath))
                    return;

                logger.LogInformation("Копирование лаунчера по целевому пути {targetPath}", targetPath);

                // An existing file at the target is kept as is; the copy only happens when the
                // target is missing.
                if (!File.Exists(targetPath))
                    File.Copy(currentPath, targetPath, true);

                var cache = await verifyCacheService.GetAsync();

                // A null cache does not stop shortcut creation; only a recorded WasShortcutCreated
                // does.
                if (cache is { WasShortcutCreated: true })
                    return;

                var shortcutPath = Path.Combine(

                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    "Advance Launcher.lnk"
                );
                logger.LogInformation("Создание ярлыка лаунчера {shortcutPath}", shortcutPath);

                if (File.Exists(shortcutPath))
                {
                    // Any existing shortcut of that name is deleted first, so the new one points
                    // at the copied executable.
                    File.Delete(shortcutPath);
                }

                ShellLink.Shortcut.CreateShortcut(targetPath).WriteToFile(shortcutPath);

                // The flag is written only after the shortcut file exists, so a failure before
                // this point means another attempt on the next run.
                await verifyCacheService.UpdateAsync(c => c.WasShortcutCreated = true);

                logger.LogInformation("Ярлык успешно создан");
            }
            catch (Exception e)
            {
                logger.LogError("Произошла ошибка при попытке переместить/создать ярлык. | {Error}", e.Message);
            }
        }
    }
}
