using EVLAREL.ZenneVel.Services.LauncherState.Interfaces;
using EVLAREL.ZenneVel.Services.LauncherState.Interfaces.Factory;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Services.LauncherState.Implementations.Factory;

/// <summary>Resolves states from the container, so every state is a fresh transient instance.</summary>
public class StateFactory(IServiceProvider services) : IStateFactory
{
    public T CreateState<T>() where T : class, ILauncherState => services.GetRequiredService<T>();

    public ILauncherState CreateState(Type stateType) => (ILauncherState)services.GetRequiredService(stateType);
}
