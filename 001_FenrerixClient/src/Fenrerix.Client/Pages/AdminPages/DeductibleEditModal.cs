/*
 * Hosts the edit form for one LossEventTypeDamageTypeModel row inside a Blazored modal. The list
 * page supplies the row as Model and itself as Parent. This component cascades itself to
 * DeductibleForm, whose inputs write into the Model it reads from here, and the surrounding
 * EditForm validates and submits that Model. A valid submit sends Model to the service, asks
 * Parent to reload, and closes the modal. A failure keeps the modal open and shows an error line.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Shared;
using System;
using System.Threading.Tasks;

namespace Fenrerix.Client.Pages.AdminPages
{
  [Layout(typeof(AdminLayout))]
  public class DeductibleEditModal : ComponentBase
  {
    [Parameter]
    public LossEventTypeDamageTypeModel Model { get; set; }

    [Inject] private ILossEventTypeDamageTypeService _lossEventTypeDamageTypeService { get; set; }

    [CascadingParameter] public BlazoredModalInstance ModalInstance { get; set; }

    [Parameter] public DeductibleListPage Parent { get; set; }

    [Parameter] public ModalAction ModalAction { get; set; }

    /// <summary>
    /// Set when the last save threw. It is shown as an error line under the footer buttons and
    /// cleared at the start of each submit.
    /// </summary>
    private bool _isInErrorState { get; set; }

    private CustomValidator _customValidator;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenComponent<SytenexModalBase>(0);
      builder.AddAttribute(1, "HeaderTitle", "Redigér");
      builder.AddAttribute(2, "HeaderTitleBold", "satser");
      builder.AddAttribute(3, "Close", EventCallback.Factory.Create(this, Close));
      builder.AddAttribute(4, "ChildContent", (RenderFragment)(modal =>
      {
        modal.OpenComponent<EditForm>(5);
        modal.AddAttribute(6, "Model", Model);
        modal.AddAttribute(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        modal.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
          form.OpenComponent<DataAnnotationsValidator>(9);
          form.CloseComponent();
          form.AddMarkupContent(10, "\r\n        ");

          form.OpenComponent<CustomValidator>(11);
          form.AddComponentReferenceCapture(12, value => _customValidator = (CustomValidator)value);
          form.CloseComponent();
          form.AddMarkupContent(13, "\r\n\r\n        ");

          // DeductibleForm reads Model from this cascaded instance during its initialization, so
          // it has to stay nested inside this CascadingValue.
          form.OpenComponent<CascadingValue<DeductibleEditModal>>(14);
          form.AddAttribute(15, "Value", this);
          form.AddAttribute(16, "ChildContent", (RenderFragment)(cascade =>
          {
            cascade.OpenComponent<DeductibleForm>(17);
            cascade.CloseComponent();
          }));
          form.CloseComponent();
          form.AddMarkupContent(18, "\r\n\r\n        ");

          form.OpenElement(19, "div");
          form.AddAttribute(20, "class", "modal-footer d-flex flex-column align-items-end");
          form.OpenElement(21, "div");
          form.AddMarkupContent(22, "<button type=\"submit\" class=\"btn btn-primary\">Gem</button>\r\n                ");
          form.OpenElement(23, "button");
          form.AddAttribute(24, "type", "button");
          form.AddAttribute(25, "class", "btn btn-secondary");
          form.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
          form.AddContent(27, "Luk");
          form.CloseElement();
          form.CloseElement();
          if (_isInErrorState)
          {
            form.AddMarkupContent(28, "<div class=\"text-danger\">Operationen fejlede.</div>");
          }
          form.CloseElement();
        }));
        modal.CloseComponent();
      }));
      builder.CloseComponent();
    }

    private void Close()
    {
      ModalInstance.CloseAsync();
    }

    /// <summary>
    /// Runs only after the EditForm validation accepts Model. The order matters:
    /// Parent.RefreshState reloads the list before the modal closes. An exception from either
    /// Modify or the refresh lands in the catch, skips Close, and leaves the modal open with the
    /// error message.
    /// </summary>
    private async Task HandleValidSubmit()
    {
      _isInErrorState = false;
      try
      {
        await _lossEventTypeDamageTypeService.Modify(Model);
        await Parent.RefreshState();
        Close();
      }
      catch (Exception )
      {
        _isInErrorState = true;
      }
    }
  }
}
