// Replacement for Furion's friendly exceptions: Oops, error code texts and their JSON answer.
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Furion.FriendlyException;

/// <summary>Gives an error code enum member its message format.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ErrorCodeItemMetadataAttribute : Attribute
{
    public ErrorCodeItemMetadataAttribute(string errorMessage)
    {
        ErrorMessage = errorMessage;
    }

    public string ErrorMessage { get; }
}

/// <summary>An error meant for the caller: its code and message reach the client as JSON.</summary>
public class AppFriendlyException : Exception
{
    public AppFriendlyException(string message, object errorCode, int statusCode) : base(message)
    {
        ErrorCode = errorCode;
        StatusCode = statusCode;
    }

    public object ErrorCode { get; }

    public int StatusCode { get; }
}

public static class Oops
{
    /// <summary>An error of the program: answered with status 500.</summary>
    public static AppFriendlyException Oh(string errorMessage, params object[] args)
    {
        return new AppFriendlyException(Format(errorMessage, args), null, 500);
    }

    /// <summary>A business error: answered with status 400.</summary>
    public static AppFriendlyException Bah(string errorMessage, params object[] args)
    {
        return new AppFriendlyException(Format(errorMessage, args), null, 400);
    }

    /// <summary>A business error from an error code enum member, whose metadata text is formatted with the args.</summary>
    public static AppFriendlyException Bah(Enum errorCode, params object[] args)
    {
        var text = errorCode.GetType().GetField(errorCode.ToString())?
            .GetCustomAttribute<ErrorCodeItemMetadataAttribute>()?.ErrorMessage ?? errorCode.ToString();
        return new AppFriendlyException(Format(text, args), errorCode.ToString(), 400);
    }

    private static string Format(string text, object[] args)
    {
        return args is { Length: > 0 } ? string.Format(text, args) : text;
    }
}

/// <summary>Answers a friendly exception with its status and a JSON body of code and message.</summary>
public class FriendlyExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not AppFriendlyException ex) return;
        context.Result = new ObjectResult(new { code = ex.ErrorCode, message = ex.Message }) { StatusCode = ex.StatusCode };
        context.ExceptionHandled = true;
    }
}
