/*
 * Creates launcher states, either by type parameter or by runtime Type.
 */
namespace EVLAREL.ZenneVel.Services.LauncherState.Interfaces.Factory;

public interface IStateFactory
{
    T CreateState<T>() where T : class, ILauncherState;

    ILauncherState CreateState(Type stateType);
}
