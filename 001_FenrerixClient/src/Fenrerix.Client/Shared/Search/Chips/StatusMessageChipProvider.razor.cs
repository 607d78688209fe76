/*
 * Handles the udestaaende query key by treating its value as the name of a public method on
 * FilterStatusMessages and using that method's string result as the chip text. GetText finds the
 * method by reflection and calls it with default arguments. When nothing matches or the text is
 * blank, the provider returns null and ChipsPanel shows no chip.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Services;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.Shared.Search.Chips;

/// <summary>
/// Search chip for status messages
/// </summary>
public class StatusMessageChipProvider : ChipProvider
{

    #region Properties

    [Inject]
    ILossEventService LossEventService { get; set; } = null!;

    #endregion

    #region Overrides

    /// <inheritdoc />
    public override bool CanHandleQueryParameter(string queryParam)
    {
        return queryParam == "udestaaende";
    }

    /// <inheritdoc />
    public override async Task<Chip> GetChipInfo(string queryValue)
    {
        var chipText = await GetText(queryValue);
        // Null text (no matching method) and blank text (the method returned nothing usable) both
        // lead to a null chip.
        if (!chipText.IsNullOrWhiteSpace())
        {
            return new Chip
            {
                Prefix = "Udeståender",
                Text = chipText!,
                Value = queryValue,
                IconClass = "fa-light fa-list-check",
                QueryParameter = "udestaaende"
            };
        }
        
        return null!;
    }

    private async Task<string?> GetText(string? queryValue)
    {
        var service = new FilterStatusMessages();
        // The method must be a public instance method declared on FilterStatusMessages itself,
        // named exactly as the query value, and must return string.
        if (service.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.Name == queryValue)
                .TrySingle(x => x.Name == queryValue, out var method)
            && method.ReturnType == typeof(string) && method.DeclaringType == service.GetType())
        {
            var parameters = method.GetParameters();
            var parameterValues = new object?[parameters.Length];

            for (var i = 0; i < parameters.Length; i++)
            {
                // Parameters without a default get null, so the method runs as if called with only
                // its optional arguments.
                parameterValues[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
            }

            return (method.Invoke(service, parameterValues) as string) ?? string.Empty;
        }

        return null;
    }

    #endregion
}
