using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// Answers an invalid request with its validation messages as plain text (400), which the client shows as they are,
/// instead of the problem-details JSON an API controller answers with otherwise. It runs before that check.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public sealed class ValidationMessageAsTextAttribute : ActionFilterAttribute
{
    public ValidationMessageAsTextAttribute() => Order = int.MinValue;

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        if (context.ModelState.IsValid)
            return;

        var messages = context.ModelState.Values
            .SelectMany(x => x.Errors)
            .Select(x => string.IsNullOrWhiteSpace(x.ErrorMessage) ? "Forespørgslen kunne ikke læses." : x.ErrorMessage)
            .Distinct();
        context.Result = new BadRequestObjectResult(string.Join(" ", messages));
    }
}
