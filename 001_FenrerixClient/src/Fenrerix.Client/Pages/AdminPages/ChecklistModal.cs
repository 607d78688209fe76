/*
 * Builds by hand the render tree of a modal form that creates one checklist item. The shared modal
 * frame wraps an EditForm bound to a private model holding the case card type, priority and text.
 * A valid submit saves the model through the checklist service and then closes the modal with an
 * Ok result, while both the header close button and Annuller cancel instead. Because the form
 * includes a DataAnnotationsValidator, OnValidSubmit fires only after the model's data annotations
 * pass.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Fenrerix.Client.Pages.AdminPages
{
  /// <summary>
  /// Creates one checklist item; opened from ChecklistPage, which reloads the list unless the modal was cancelled.
  /// </summary>
  public class ChecklistModal : ComponentBase
  {
    [CascadingParameter]
    public BlazoredModalInstance ModalInstance { get; set; }

    [Inject]
    private IChecklistService ChecklistService { get; set; }

    /// <summary>
    /// One model instance lives for the life of the modal. The ValueChanged callbacks write into it
    /// field by field, and this same instance is what AddAsync sends.
    /// </summary>
    private readonly ChecklistItemModel _item = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // Each sequence number is a fixed literal, so Blazor's diff can match frames between
      // renders. The numbers must stay unique and increasing within this method.
      builder.OpenComponent<SytenexModalBase>(0);
      builder.AddComponentParameter(1, "HeaderTitle", "Nyt");
      builder.AddComponentParameter(2, "HeaderTitleBold", "tjeklistepunkt");
      builder.AddComponentParameter(3, "Close", EventCallback.Factory.Create(this, CancelAsync));
      // The modal frame's content is passed as a RenderFragment under the ChildContent parameter
      // name.
      builder.AddAttribute(4, "ChildContent", (RenderFragment)(modalContent =>
      {
        modalContent.OpenComponent<EditForm>(5);
        modalContent.AddComponentParameter(6, "Model", _item);
        modalContent.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        // EditForm's ChildContent is a RenderFragment<EditContext>; the context argument is not
        // used here.
        modalContent.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
          form.OpenComponent<DataAnnotationsValidator>(9);
          form.CloseComponent();

          form.OpenElement(10, "div");
          form.AddAttribute(11, "class", "modal-body d-flex flex-column gap-3");

          form.OpenComponent<SytenexInputEnum<CaseCardType>>(12);
          form.AddComponentParameter(13, "Label", "Sagskorttype");
          // Value, ValueChanged and ValueExpression together form a two-way binding, and the
          // expression lets validation messages find the bound field.
          form.AddComponentParameter(14, "Value", _item.CaseCardType);
          form.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<CaseCardType>(this, value => _item.CaseCardType = value));
          form.AddComponentParameter(16, "ValueExpression", (Expression<Func<CaseCardType>>)(() => _item.CaseCardType));
          form.CloseComponent();

          form.OpenComponent<SytenexInputInt>(17);
          form.AddComponentParameter(18, "Label", "Prioritet");
          form.AddComponentParameter(19, "Value", _item.SortPriority);
          form.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _item.SortPriority = value));
          form.AddComponentParameter(21, "ValueExpression", (Expression<Func<int?>>)(() => _item.SortPriority));
          form.CloseComponent();

          form.OpenComponent<SytenexInputTextArea>(22);
          form.AddComponentParameter(23, "Label", "Tjeklistepunkt");
          form.AddComponentParameter(24, "Value", _item.Text);
          form.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _item.Text = value));
          form.AddComponentParameter(26, "ValueExpression", (Expression<Func<string>>)(() => _item.Text));
          form.CloseComponent();

          form.CloseElement();

          form.OpenElement(27, "div");
          form.AddAttribute(28, "class", "modal-footer");
          // A plain submit button inside the form triggers EditForm validation and, on success,
          // HandleValidSubmit.
          form.AddMarkupContent(29, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>");
          // This button has type button so that pressing it cancels without submitting the form.
          form.OpenElement(30, "button");
          form.AddAttribute(31, "type", "button");
          form.AddAttribute(32, "class", "btn btn-secondary");
          form.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
          form.AddContent(34, "Annuller");
          form.CloseElement();
          form.CloseElement();
        }));
        modalContent.CloseComponent();
      }));
      builder.CloseComponent();
    }

    /// <summary>
    /// The item is saved before the modal closes. If AddAsync throws, the modal stays open and no
    /// Ok result is ever returned.
    /// </summary>
    private async Task HandleValidSubmit()
    {
      await ChecklistService.AddAsync(_item);
      await ModalInstance.CloseAsync(ModalResult.Ok());
    }

    /// <summary>
    /// Cancelling saves nothing, and the caller receives a cancelled result.
    /// </summary>
    private async Task CancelAsync()
    {
      await ModalInstance.CancelAsync();
    }
  }
}
