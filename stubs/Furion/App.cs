// Replacement for Furion's App, L and AddInject: the running host's configuration and services,
// localized texts, and the registration of controllers, filters and scanned services.
using System.Reflection;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Furion;

public static class App
{
    private static IServiceCollection _services;
    private static IServiceProvider _registrationServices;

    public static IConfiguration Configuration { get; private set; }

    /// <summary>The host's root services; before the host is built, a provider over the services registered so far.</summary>
    public static IServiceProvider RootServices
    {
        get => _rootServices ?? (_registrationServices ??= _services.BuildServiceProvider());
        private set => _rootServices = value;
    }

    private static IServiceProvider _rootServices;

    /// <summary>Binds the configuration section named like the type less "Options", e.g. DbConnection.</summary>
    public static T GetOptions<T>() where T : class, new()
    {
        var name = typeof(T).Name;
        if (name.EndsWith("Options")) name = name[..^"Options".Length];
        return Configuration.GetSection(name).Get<T>() ?? new T();
    }

    public static T GetService<T>(IServiceProvider serviceProvider = null) where T : class
    {
        return (serviceProvider ?? RootServices).GetService<T>();
    }

    public static T GetRequiredService<T>(IServiceProvider serviceProvider = null) where T : class
    {
        return (serviceProvider ?? RootServices).GetRequiredService<T>();
    }

    /// <summary>Registers MVC with the dynamic controllers, the friendly error and unit of work filters, and the services of the assemblies.</summary>
    public static IServiceCollection AddInject(this IServiceCollection services, IConfiguration configuration, params Assembly[] assemblies)
    {
        _services = services;
        _registrationServices = null;
        _rootServices = null;
        Configuration = configuration;
        assemblies = assemblies.Append(typeof(App).Assembly).ToArray();
        services.AddHttpContextAccessor();
        var mvc = services.AddControllers(options =>
            {
                options.Conventions.Add(new DynamicApiControllerConvention());
                options.Filters.Add<FriendlyExceptionFilter>();
                options.Filters.Add<UnitOfWorkFilter>();
            })
            .AddNewtonsoftJson();
        mvc.ConfigureApplicationPartManager(manager =>
        {
            foreach (var assembly in assemblies.Where(a => manager.ApplicationParts.OfType<AssemblyPart>().All(p => p.Assembly != a)))
                manager.ApplicationParts.Add(new AssemblyPart(assembly));
            manager.FeatureProviders.Add(new DynamicApiControllerFeatureProvider());
        });
        services.AddTransients(assemblies);
        return services;
    }

    /// <summary>Takes the built host's services as the root services and maps the controllers.</summary>
    public static WebApplication UseInject(this WebApplication app)
    {
        RootServices = app.Services;
        app.MapControllers();
        return app;
    }
}

/// <summary>Localized texts: this replacement has one culture, so a text is its key formatted with the args.</summary>
public static class L
{
    public static LocalizedTexts Text { get; } = new();

    public class LocalizedTexts
    {
        public string this[string name] => name;

        public string this[string name, params object[] arguments] => string.Format(name, arguments);
    }
}
