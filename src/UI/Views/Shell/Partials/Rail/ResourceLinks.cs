/*
 * Fixed external link targets for the shell rail, held as compile-time constants, so each use is
 * copied into the calling code.
 */
namespace EVLAREL.ZenneVel.UI.Views.Shell.Partials.Rail;

public static class ResourceLinks
{
    /// <summary>
    /// Changing a value means rebuilding every assembly that reads it, because const values are
    /// inlined at compile time.
    /// </summary>
    public const string Forum = "https://forum.project.example/";
    public const string Discord = "https://discord.com/invite/example";
    public const string Telegram = "https://t.me/example";
    public const string Vk = "https://vk.com/example";
    public const string YouTube = "https://www.youtube.com/@example";
    public const string Twitch = "https://twitch.tv/example";
    public const string Shop = "https://project.example/donate";
    public const string Radio = "https://radio.project.example";
}
