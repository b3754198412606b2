// Replacement for Furion's dependency injection: lifetimes, named services and assembly scanning.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DependencyInjection;

/// <summary>Marks a class registered as a transient service.</summary>
public interface ITransient
{
}

/// <summary>Marks a class registered as itself only, not under its interfaces.</summary>
public interface IPrivateDependency
{
}

/// <summary>Registers the class under a name, resolved through <see cref="INamedServiceProvider{TService}"/>.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class InjectionAttribute : Attribute
{
    public string Named { get; set; }
}

/// <summary>Leaves the class out of scanning and sniffing.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct)]
public class SuppressSnifferAttribute : Attribute
{
}

/// <summary>Resolves a service registered under a name.</summary>
public interface INamedServiceProvider<TService> where TService : class
{
    TService GetRequiredService<ILifetime>(string serviceName) where ILifetime : class;
}

internal static class NamedServices
{
    internal static readonly Dictionary<string, Type> Types = new();
}

public class NamedServiceProvider<TService> : INamedServiceProvider<TService> where TService : class
{
    private readonly IServiceProvider _serviceProvider;

    public NamedServiceProvider(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public TService GetRequiredService<ILifetime>(string serviceName) where ILifetime : class
    {
        if (!NamedServices.Types.TryGetValue(serviceName, out var type) || !typeof(TService).IsAssignableFrom(type))
            throw new InvalidOperationException($"No {typeof(TService).Name} is registered under the name '{serviceName}'.");
        return (TService)_serviceProvider.GetRequiredService(type);
    }
}

public static class DependencyInjectionServiceCollectionExtensions
{
    /// <summary>Registers every ITransient class of the assemblies, and each [Injection(Named)] class by its name.</summary>
    public static IServiceCollection AddTransients(this IServiceCollection services, IEnumerable<Assembly> assemblies)
    {
        services.AddTransient(typeof(INamedServiceProvider<>), typeof(NamedServiceProvider<>));
        foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
        {
            if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition) continue;
            var named = type.GetCustomAttribute<InjectionAttribute>(false)?.Named;
            if (!typeof(ITransient).IsAssignableFrom(type) && named == null) continue;
            services.AddTransient(type);
            if (named != null) NamedServices.Types[named] = type;
            if (typeof(IPrivateDependency).IsAssignableFrom(type)) continue;
            foreach (var face in type.GetInterfaces().Where(i => i.Assembly == type.Assembly))
                services.AddTransient(face, type);
        }
        return services;
    }
}
