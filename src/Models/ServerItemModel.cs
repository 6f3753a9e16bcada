using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EVLAREL.ZenneVel.Models;

/// <summary>
/// A game server card. Players, password and availability are refreshed by the servers' check;
/// the brushes are immutable, so the model may be created off the UI thread.
/// </summary>
public partial class ServerItemModel : ObservableObject
{
    public ServerItemModel(string name, int players, Color color, string ip, int port, string? password = null)
    {
        Name = name;
        PlayersCount = players;
        Color = color;
        IpAddress = ip;
        Port = port;
        SavedPassword = password;
        DotBrush = new ImmutableSolidColorBrush(color);
        GlowBrush = new ImmutableRadialGradientBrush(
            [new ImmutableGradientStop(0, Color.FromArgb(150, color.R, color.G, color.B)),
             new ImmutableGradientStop(1, Color.FromArgb(0, color.R, color.G, color.B))],
            radius: 0.5);
    }

    public string Name { get; }
    public Color Color { get; }
    public int Port { get; }

    /// <summary>The password from the developer's secret file, used without asking.</summary>
    public string? SavedPassword { get; }

    public IBrush DotBrush { get; }
    public IBrush GlowBrush { get; }

    /// <summary>A host name until it is resolved, then the IPv4 address.</summary>
    [ObservableProperty]
    public partial string IpAddress { get; set; }

    [ObservableProperty]
    public partial int PlayersCount { get; set; }

    [ObservableProperty]
    public partial bool HasPassword { get; set; }

    [ObservableProperty]
    public partial bool IsAvailable { get; set; }
}
