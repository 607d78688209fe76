/*
 * Provides a four-character zip code input that keeps the page URL's postnr query parameter in
 * step with what the user types, and asks the parent to refresh its search. Typing updates the
 * local value and replaces the current history entry's URL, so keystrokes add no back-button
 * steps. Leaving the field or submitting the form discards an incomplete or invalid code. The
 * current URL and page title come from JavaScript functions, and the parent's ZipCode parameter
 * seeds the input on every parameter update.
 */
using BlazorHistory;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Fenrerix.Client.Shared;

public class ZipCodeFilter : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "form");
            __builder.AddMultipleAttributes(1, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(AdditionalAttributes));
            __builder.AddAttribute(2, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>(this, HandleChange));
            if (Label != null)
            {
                __builder.OpenElement(3, "label");
                __builder.AddAttribute(4, "class", "form-label");
                __builder.AddContent(5, Label);
                __builder.CloseElement();
            }
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "input-group");
            __builder.OpenElement(8, "input");
            __builder.AddAttribute(9, "class", "form-control px-2");
            __builder.AddAttribute(10, "placeholder", Placeholder);
            __builder.AddAttribute(11, "aria-label", "postnr");
            // The input is bound one way to _zipCode; typed text reaches that field only through
            // HandleInput.
            __builder.AddAttribute(12, "value", _zipCode);
            __builder.AddAttribute(13, "maxlength", "4");
            __builder.AddAttribute(14, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleInput));
            __builder.AddAttribute(15, "onblur", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, HandleChange));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

    [Parameter(CaptureUnmatchedValues = true)]
    public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

    [Parameter]
    public string ZipCode { get; set; }
    
    [Parameter]
    public string? Label { get; set; }
    
    [Parameter]
    public string? Placeholder { get; set; }
   
    [Parameter][EditorRequired]
    public EventCallback UpdateSearch { get; set; }

    [Inject] IJSRuntime JSRuntime { get; set; }
    
    [Inject]
    IBlazorHistoryService BlazorHistoryService { get; set; }
    
    [Inject]
    NavigationManager NavigationManager { get; set; }

    public const string QueryParameter = "postnr";

    private string _zipCode;

    protected override void OnParametersSet()
    {
        // This overwrites any locally typed value whenever the parent re-renders this component
        // with parameters, so the parent's ZipCode wins.
        _zipCode = ZipCode;
        
        base.OnParametersSet();
    }

    private async Task HandleInput(ChangeEventArgs arg)
    {
        var currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL");
        var title = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
        string newUri = "";
        var zipCode = (string)(arg.Value ?? "");
        // A code is valid only if it has exactly four characters and parses to an integer from 0
        // to 9999. For example, "0800" is valid and is kept as the string "0800" with its leading
        // zero, "12a4" fails to parse, and "123" is too short.
        var zipCodeIsValidated = zipCode.Length == 4 && int.TryParse(zipCode, out var zipValue) && zipValue >= 0 &&
                                 zipValue <= 9999;

        // Empty input removes the query parameter, because a null value passed to
        // GetUriWithQueryParameters drops it from the URL.
        if (string.IsNullOrEmpty(zipCode))
            newUri = NavigationManager.GetUriWithQueryParameters(currentUrl,
                new Dictionary<string, object?>()
                    { [QueryParameter] = null });
        
        if (zipCodeIsValidated)
            newUri = NavigationManager.GetUriWithQueryParameters(currentUrl,
                new Dictionary<string, object?>()
                    { [QueryParameter] = zipCode });

        _zipCode = zipCode;

        await BlazorHistoryService.ReplaceState("", title, newUri);

        // The parent is notified after every input event, not only after a URL change.
        await UpdateSearch.InvokeAsync();
    }

    private async Task HandleChange()
    {
        var currentUrl = await JSRuntime.InvokeAsync<string>("getCurrentURL");
        var title = await JSRuntime.InvokeAsync<string>("getCurrentPageTitle");
        var zipCode = _zipCode ?? "";
        var zipCodeIsValidated = zipCode.Length == 4 && int.TryParse(zipCode, out var zipValue) && zipValue >= 0 &&
                                 zipValue <= 9999;

        // On blur or submit, an incomplete code such as "12" is dropped from the input. The URL is
        // cleared and the search refreshed only when the parent still holds a ZipCode, so nothing
        // further happens if none was set.
        if (!zipCodeIsValidated)
        {
            _zipCode = null;
            if (ZipCode != null)
            {
                var newUri = NavigationManager.GetUriWithQueryParameters(currentUrl,
                    new Dictionary<string, object?>()
                        { [QueryParameter] = null });
                await BlazorHistoryService.ReplaceState("", title, newUri);
                await UpdateSearch.InvokeAsync();
            }
        }
        
        await Task.CompletedTask;
    }
}
