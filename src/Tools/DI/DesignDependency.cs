/*
 * Markup extension that supplies a service to the designer: on each use it builds a fresh
 * container from the common registrations, resolves the requested type and, when the instance opts
 * in, fills it with design data.
 */
using System;
using EVLAREL.ZenneVel.Extensions;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;

namespace EVLAREL.ZenneVel.Tools.DI;

public class DesignDependency : MarkupExtension
{
    private readonly Type _requiredType;

    public DesignDependency(Type requiredType)
    {
        _requiredType = requiredType;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // A new container per ProvideValue means instances registered as singletons are not shared
        // between separate markup uses.
        var services = new ServiceCollection();
        services.AddCommonServices();
        var provider = services.BuildServiceProvider();
        var instance = provider.GetRequiredService(_requiredType);

        if (instance is IUseDesignData useDesignData)
        {
            useDesignData.SetDesignData();
        }

        return instance;
    }
}
