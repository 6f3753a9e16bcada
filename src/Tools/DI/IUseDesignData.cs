/*
 * Marks a type that can load its design data through one parameterless call.
 */
using System.Diagnostics.CodeAnalysis;
using EVLAREL.ZenneVel.Tools.Handlers.DialogHandler;

namespace EVLAREL.ZenneVel.Tools.DI;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public interface IUseDesignData
{
    void SetDesignData();
}
