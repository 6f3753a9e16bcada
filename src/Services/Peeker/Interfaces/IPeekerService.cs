using EVLAREL.ZenneVel.Services.Peeker.Data;

namespace EVLAREL.ZenneVel.Services.Peeker.Interfaces;

public interface IPeekerService
{
    /// <summary>Resolves a host name to its first IPv4 address over DNS-over-HTTPS; null on failure.</summary>
    Task<string?> GetIpFromGoogleDns(string host, CancellationToken cancellationToken);

    /// <summary>Asks a game server for its info over UDP; null when it does not answer properly.</summary>
    Task<ServerInfo?> GetServerOnline(string ip, int port, CancellationToken cancellationToken);
}
