using EVLAREL.ZenneVel.Services.Modification.Implementations;
using EVLAREL.ZenneVel.Services.Modification.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Services.Modification;

public static class ModificationServiceExtensions
{
    public static IServiceCollection AddModificationService(this IServiceCollection services) =>
        services
            .AddSingleton<IInstalledModsStore, InstalledModsStore>()
            .AddTransient<IModificationService, ModificationService>();
}
