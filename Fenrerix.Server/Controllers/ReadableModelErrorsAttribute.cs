using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Answers an invalid request with 400 and the models' own Danish messages as plain text (the client shows the body),
/// instead of the framework's English problem details. Runs before [ApiController]'s own check.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ReadableModelErrorsAttribute : Attribute, IActionFilter, IOrderedFilter
{
    public int Order => -3000;

    public void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.ModelState.IsValid)
            return;

        var messages = context.ModelState
            .Where(x => x.Value!.Errors.Count > 0)
            .SelectMany(x => x.Value!.Errors.Select(error => Message(x.Key, error)))
            .Distinct();
        context.Result = new BadRequestObjectResult(string.Join(" ", messages));
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    /// <summary>
    /// The models' validation attributes speak Danish; what the JSON reader or binder says does not.
    /// </summary>
    private static string Message(string key, Microsoft.AspNetCore.Mvc.ModelBinding.ModelError error)
        => error.Exception != null || string.IsNullOrEmpty(error.ErrorMessage) || key.StartsWith('$') || key == "" ||
           error.ErrorMessage.Contains("JSON") || error.ErrorMessage.StartsWith("The ")
            ? $"Forespørgslen kunne ikke læses{(key is "" or "$" ? "" : $" ({key.TrimStart('$', '.')})")}."
            : error.ErrorMessage;
}
