// Replacement for Furion's dynamic API controllers: IDynamicApiController classes become MVC
// controllers routed "api/{camelCase name}/{action template}".
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Furion.DynamicApiController;

/// <summary>Marks a class whose public actions are served as an API controller.</summary>
public interface IDynamicApiController
{
}

/// <summary>Names the controller (its route segment) and its groups.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class ApiDescriptionSettingsAttribute : Attribute
{
    public ApiDescriptionSettingsAttribute(params string[] groups)
    {
        Groups = groups;
    }

    public string[] Groups { get; }

    public string Name { get; set; }

    public int Order { get; set; }
}

/// <summary>Adds every public, concrete IDynamicApiController class to the controllers.</summary>
public class DynamicApiControllerFeatureProvider : IApplicationFeatureProvider<ControllerFeature>
{
    public void PopulateFeature(IEnumerable<ApplicationPart> parts, ControllerFeature feature)
    {
        foreach (var type in parts.OfType<IApplicationPartTypeProvider>().SelectMany(p => p.Types))
        {
            if (type.IsPublic && !type.IsAbstract && !type.IsGenericType && typeof(IDynamicApiController).IsAssignableFrom(type)
                && !feature.Controllers.Contains(type))
                feature.Controllers.Add(type);
        }
    }
}

/// <summary>Routes dynamic controllers and binds complex parameters from the body, simple ones from the query.</summary>
public class DynamicApiControllerConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IDynamicApiController).IsAssignableFrom(c.ControllerType)))
        {
            var name = controller.ControllerType.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Name ?? controller.ControllerName;
            var route = new AttributeRouteModel(new RouteAttribute($"api/{char.ToLowerInvariant(name[0])}{name[1..]}"));
            foreach (var selector in controller.Selectors) selector.AttributeRouteModel = route;
            foreach (var parameter in controller.Actions.SelectMany(a => a.Parameters).Where(p => p.BindingInfo?.BindingSource == null))
            {
                parameter.BindingInfo ??= new BindingInfo();
                parameter.BindingInfo.BindingSource = IsSimple(parameter.ParameterType) ? BindingSource.Query : BindingSource.Body;
            }
        }
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
    }
}
