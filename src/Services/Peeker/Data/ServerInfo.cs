namespace EVLAREL.ZenneVel.Services.Peeker.Data;

public sealed record ServerInfo(int PlayersCount, bool HasPassword);
