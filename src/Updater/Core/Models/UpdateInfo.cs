using System.Text.Json.Serialization;
using EVLAREL.Updater.Core.Types;

namespace EVLAREL.Updater.Core.Models;

/// <summary>launcher/version.json on the mirror.</summary>
public class UpdateInfo
{
    public string Version { get; set; } = string.Empty;

    /// <summary>The update that applies when Version is newer than the running launcher.</summary>
    public UpdateKind Kind { get; set; }

    [JsonPropertyName("message")]
    public string DefaultMessage { get; set; } = string.Empty;

    /// <summary>Texts per version.</summary>
    public Dictionary<string, string> Messages { get; set; } = [];

    public string? GetMessageForVersion(string version) => Messages.GetValueOrDefault(version);
}
