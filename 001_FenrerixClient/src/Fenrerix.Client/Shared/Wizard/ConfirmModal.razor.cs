/*
 * Shows a confirmation dialog inside a Blazored.Modal instance, putting Title in the header of
 * SytenexModalBase and Text in the body. The confirm button closes the modal with an Ok result.
 * The cancel button and the header close both close it with Cancel, so the code that opened the
 * modal tells the outcomes apart by the result it awaits. ModalInstance is a cascading parameter,
 * so the component has to be shown through the modal service for either close path to work.
 */
using System;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.Shared.Wizard;

public class ConfirmModal : ComponentBase
{
	[Parameter]
	[EditorRequired]
	public string Title { get; set; }

	[Parameter]
	[EditorRequired]
	public string Text { get; set; }

	[CascadingParameter]
	public BlazoredModalInstance ModalInstance { get; set; }

	private async Task CloseModalAsync()
	{
		// Cancel is shared by the header close and the "Annuller" button, so dismissing and
		// declining give the same result.
		await ModalInstance.CloseAsync(ModalResult.Cancel());
	}

	private async Task ConfirmAsync()
	{
		// Ok is the only result that signals the user chose to continue.
		await ModalInstance.CloseAsync(ModalResult.Ok());
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<SytenexModalBase>(0);
		__builder.AddComponentParameter(1, "HeaderTitle", (object?)RuntimeHelpers.TypeCheck<string>(Title));
		// The header close is wired to the same cancel path as the footer button.
		__builder.AddComponentParameter(2, "Close", (object?)RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, (Func<Task>)(() => CloseModalAsync()))));
		__builder.AddAttribute(3, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
		{
			__builder2.OpenElement(4, "div");
			__builder2.AddAttribute(5, "class", "modal-body");
			__builder2.AddAttribute(6, "b-ouvc56aoez");
			__builder2.AddContent(7, Text);
			__builder2.CloseElement();
			__builder2.AddMarkupContent(8, "\r\n    ");
			__builder2.OpenElement(9, "div");
			__builder2.AddAttribute(10, "class", "modal-footer");
			__builder2.AddAttribute(11, "b-ouvc56aoez");
			__builder2.OpenElement(12, "button");
			__builder2.AddAttribute(13, "type", "submit");
			__builder2.AddAttribute(14, "class", "btn btn-primary");
			// Confirmation is handled by the click handler, which closes the modal with Ok.
			__builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(15, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)(() => ConfirmAsync())));
			__builder2.AddAttribute(16, "b-ouvc56aoez");
			__builder2.AddMarkupContent(17, "Fortsæt");
			__builder2.CloseElement();
			__builder2.AddMarkupContent(18, "\r\n        ");
			__builder2.OpenElement(19, "button");
			__builder2.AddAttribute(20, "type", "button");
			__builder2.AddAttribute(21, "class", "btn btn-secondary");
			// The secondary button calls the same cancel method as the header close.
			__builder2.AddAttribute<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(22, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Func<Task>)(() => CloseModalAsync())));
			__builder2.AddAttribute(23, "b-ouvc56aoez");
			__builder2.AddContent(24, "Annuller");
			__builder2.CloseElement();
			__builder2.CloseElement();
		}));
		__builder.CloseComponent();
	}
}
