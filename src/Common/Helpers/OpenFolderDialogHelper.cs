using Avalonia.Platform.Storage;

namespace EVLAREL.ZenneVel.Common.Helpers;

public static class OpenFolderDialogHelper
{
    /// <summary>
    /// Shows a folder picker over the main window; null when cancelled or the folder has no local path.
    /// </summary>
    public static async Task<string?> OpenFolderDialog(string? title = null)
    {
        if (App.MainWindow is not { } window)
            return null;

        var folders = await window.StorageProvider.OpenFolderPickerAsync(
            new FolderPickerOpenOptions { Title = title ?? "Выберите папку", AllowMultiple = false });

        return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
    }
}
