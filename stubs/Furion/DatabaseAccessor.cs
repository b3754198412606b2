// Replacement for Furion's unit of work: the marked action runs in one SqlSugar transaction.
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace Furion.DatabaseAccessor;

/// <summary>Runs the action in a transaction: committed on success, rolled back on an exception.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class UnitOfWorkAttribute : Attribute
{
}

public class UnitOfWorkFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var method = (context.ActionDescriptor as ControllerActionDescriptor)?.MethodInfo;
        if (method == null || !method.IsDefined(typeof(UnitOfWorkAttribute), true))
        {
            await next();
            return;
        }

        var db = context.HttpContext.RequestServices.GetRequiredService<ISqlSugarClient>();
        await db.Ado.BeginTranAsync();
        var executed = await next();
        if (executed.Exception == null || executed.ExceptionHandled)
            await db.Ado.CommitTranAsync();
        else
            await db.Ado.RollbackTranAsync();
    }
}
