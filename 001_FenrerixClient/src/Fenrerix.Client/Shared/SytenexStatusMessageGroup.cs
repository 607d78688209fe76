/*
 * Shows a collapsible group of outstanding status messages, where each remedy offered for a
 * message becomes a button that runs it against the owning case file page. The group renders only
 * when Messages holds at least one item; otherwise nothing is output.
 * SytenexStatusMessagesTemplate is given the messages together with a template that this component
 * supplies for each message and remedy pair.
 */
using Microsoft.AspNetCore.Components;
using Fenrerix.Client.Pages.CaseFilePages;
using Fenrerix.Client.Services;

namespace Fenrerix.Client.Shared;

public class SytenexStatusMessageGroup : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (Messages.Any())
        {
            __builder.OpenComponent<SytenexCollapse>(0);
            __builder.AddComponentParameter(1, "Title", (object)"Udeståender");
            __builder.AddComponentParameter(2, "IsStatusMessageGroup", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true));
            __builder.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<SytenexStatusMessagesTemplate>(4);
                __builder2.AddComponentParameter(5, "Messages", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IEnumerable<global::Fenrerix.Client.Services.ClientStatusMessage>>(Messages));
                __builder2.AddAttribute(6, "RemedyTemplate", (Microsoft.AspNetCore.Components.RenderFragment<System.ValueTuple<global::Fenrerix.Client.Services.ClientStatusMessage, Fenrerix.Client.Services.IRemedy>> )((msg) => (__builder3) => {
                    __builder3.OpenElement(7, "button");
                    // A message with more than one remedy gets dropdown-item styling, and a
                    // message with a single remedy gets a primary button. For example, three
                    // remedies give three dropdown items and one remedy gives one button. Count
                    // walks the Remedies sequence again on every render.
                    __builder3.AddAttribute(8, "class", System.Linq.Enumerable.Count<global::Fenrerix.Client.Services.IRemedy>(((global::Fenrerix.Client.Services.ClientStatusMessage)msg.Item1).Remedies) > 1 ? "dropdown-item" : "btn btn-primary text-nowrap");
                    __builder3.AddAttribute(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                    {
                        // Each remedy receives the page given as Page and the injected
                        // RemedyService.
                        await ((global::Fenrerix.Client.Services.IRemedy)msg.Item2).Execute(Page, RemedyService);
                    }));
                    __builder3.AddContent(10, ((global::Fenrerix.Client.Services.IRemedy)msg.Item2).ActionMessage);
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }

    [Parameter][EditorRequired]
    public CaseFilePageBase Page { get; set; }

    [Inject]
    private IRemedyService RemedyService { get; set; }
    
    /// <summary>
    /// This defaults to an empty sequence, so the Any check works when the parameter is omitted.
    /// </summary>
    [Parameter]
    public IEnumerable<ClientStatusMessage> Messages { get; set; } = [];
}
