/*
 * Renders the signed-in user's profile page as a hand-built Blazor render tree: a form bound to a
 * UserModel fetched from IUserService, followed by a fixed notice about how contact details are
 * shared. OnInitializedAsync loads the model and creates the EditContext; until then only the
 * heading renders. OnAfterRender then runs the email check once and re-renders so the
 * incomplete-profile banner can appear. Submitting runs the same check, saves through the service
 * and resets the modified state, which disables the save button and shows the saved indicator.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models;

namespace Fenrerix.Client.Pages;

[Authorize]
[Layout(typeof(ContentLayout))]
[Route("/minside")]
public class UserProfile : ComponentBase
{
	/// <summary>
	/// Added to every element and also written inside each raw markup string below, so changing it
	/// here means changing those strings too.
	/// </summary>
	private const string ScopeAttribute = "b-fiyra4iz38";

	[Inject] private IUserService _userService { get; set; }

	/// <summary>
	/// A placeholder until OnInitializedAsync replaces it; the EditContext is built from the loaded
	/// instance, not this one.
	/// </summary>
	private UserModel User { get; set; } = new UserModel();

	/// <summary>
	/// Stays null until the profile has loaded, and BuildRenderTree skips the whole form while it
	/// is null.
	/// </summary>
	private EditContext Context { get; set; }

	/// <summary>
	/// Filled by the reference capture during rendering, so it is not available before the form's
	/// first render.
	/// </summary>
	private CustomValidator _customValidator;
	private bool _profileSaved { get; set; }
	/// <summary>
	/// Makes sure the post-render validation runs only once; without it, the StateHasChanged call
	/// in OnAfterRender would trigger another render and validation pass on every render.
	/// </summary>
	private bool _initialized { get; set; }

	/// <summary>
	/// The sequence numbers identify each frame's position for Blazor's diffing, so each call must
	/// keep its own constant number; reusing or shifting them between renders breaks updates.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "container profile-container my-4 d-flex flex-column p-3 gap-4");
		builder.AddAttribute(2, ScopeAttribute);
		builder.AddMarkupContent(3, "<h4 b-fiyra4iz38>Min side</h4>");

		if (Context != null)
		{
			builder.OpenComponent<EditForm>(4);
			builder.AddComponentParameter(5, "EditContext", Context);
			builder.AddComponentParameter(6, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
			builder.AddComponentParameter(7, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
			{
				formBuilder.OpenComponent<DataAnnotationsValidator>(8);
				formBuilder.CloseComponent();

				formBuilder.OpenComponent<CustomValidator>(10);
				formBuilder.AddComponentReferenceCapture(11, reference => _customValidator = (CustomValidator)reference);
				formBuilder.CloseComponent();

				formBuilder.OpenElement(13, "div");
				formBuilder.AddAttribute(14, "class", "d-flex flex-column gap-3");
				formBuilder.AddAttribute(15, ScopeAttribute);

				// Any validation message in the context shows this banner, whether it came from
				// data annotations or the custom validator, even though the text only names the
				// email.
				if (Context.GetValidationMessages().Any())
				{
					formBuilder.AddMarkupContent(16, "<p class=\"text-danger\" b-fiyra4iz38>Denne profil er ikke komplet. Udfyld e-mailadresse.</p>");
				}

				formBuilder.OpenComponent<SytenexInputText>(17);
				formBuilder.AddComponentParameter(18, "Label", "Navn");
				// The name can't be edited here, but it is still bound so the value shows and is
				// sent back on save.
				formBuilder.AddComponentParameter(19, "IsReadOnly", true);
				formBuilder.AddComponentParameter(20, "Value", User.Name);
				formBuilder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.Name = value));
				formBuilder.AddComponentParameter(22, "ValueExpression", (Expression<Func<string>>)(() => User.Name));
				formBuilder.CloseComponent();

				formBuilder.OpenElement(24, "div");
				formBuilder.AddAttribute(25, "class", "row");
				formBuilder.AddAttribute(26, ScopeAttribute);

				formBuilder.OpenComponent<SytenexInputText>(27);
				formBuilder.AddComponentParameter(28, "class", "col-8");
				formBuilder.AddComponentParameter(29, "IsRequired", true);
				formBuilder.AddComponentParameter(30, "Label", "E-mail");
				formBuilder.AddComponentParameter(31, "Value", User.Email);
				formBuilder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.Email = value));
				formBuilder.AddComponentParameter(33, "ValueExpression", (Expression<Func<string>>)(() => User.Email));
				formBuilder.CloseComponent();

				formBuilder.OpenComponent<SytenexInputText>(35);
				formBuilder.AddComponentParameter(36, "class", "col-4");
				formBuilder.AddComponentParameter(37, "Label", "Telefonnummer");
				formBuilder.AddComponentParameter(38, "Value", User.PhoneNumber);
				formBuilder.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.PhoneNumber = value));
				formBuilder.AddComponentParameter(40, "ValueExpression", (Expression<Func<string>>)(() => User.PhoneNumber));
				formBuilder.CloseComponent();

				formBuilder.CloseElement();

				formBuilder.OpenComponent<SytenexInputCheckbox>(42);
				formBuilder.AddComponentParameter(43, "Label", "Deaktivér e-mailnotifikationer");
				// Fires next to the normal binding so CheckboxChanged can tell the context the
				// field changed.
				formBuilder.AddComponentParameter(44, "ExtraValueChangedCallback", EventCallback.Factory.Create<bool?>(this, (Action)CheckboxChanged));
				formBuilder.AddComponentParameter(45, "Value", User.DisableEmailNotifications);
				formBuilder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => User.DisableEmailNotifications = value));
				formBuilder.AddComponentParameter(47, "ValueExpression", (Expression<Func<bool>>)(() => User.DisableEmailNotifications));
				formBuilder.CloseComponent();

				formBuilder.OpenComponent<SytenexAddressInput>(49);
				formBuilder.AddComponentParameter(50, "Label", "Adresse");
				// Choosing a suggested address fills address, city, postal code and country at
				// once through UpdateAddress.
				formBuilder.AddComponentParameter(51, "AddressChosen", EventCallback.Factory.Create<AddressModel>(this, UpdateAddress));
				formBuilder.AddComponentParameter(52, "Value", User.Address);
				formBuilder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.Address = value));
				formBuilder.AddComponentParameter(54, "ValueExpression", (Expression<Func<string>>)(() => User.Address));
				formBuilder.CloseComponent();

				formBuilder.OpenElement(56, "div");
				formBuilder.AddAttribute(57, "class", "row");
				formBuilder.AddAttribute(58, ScopeAttribute);

				formBuilder.OpenComponent<SytenexInputText>(59);
				formBuilder.AddComponentParameter(60, "class", "col-4");
				formBuilder.AddComponentParameter(61, "Label", "Postnummer");
				formBuilder.AddComponentParameter(62, "Value", User.PostalCode);
				formBuilder.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.PostalCode = value));
				formBuilder.AddComponentParameter(64, "ValueExpression", (Expression<Func<string>>)(() => User.PostalCode));
				formBuilder.CloseComponent();

				formBuilder.OpenComponent<SytenexInputText>(66);
				formBuilder.AddComponentParameter(67, "class", "col-8");
				formBuilder.AddComponentParameter(68, "Label", "By");
				formBuilder.AddComponentParameter(69, "Value", User.City);
				formBuilder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.City = value));
				formBuilder.AddComponentParameter(71, "ValueExpression", (Expression<Func<string>>)(() => User.City));
				formBuilder.CloseComponent();

				formBuilder.CloseElement();

				formBuilder.OpenComponent<SytenexInputText>(73);
				formBuilder.AddComponentParameter(74, "Label", "Land");
				formBuilder.AddComponentParameter(75, "Value", User.Country);
				formBuilder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, value => User.Country = value));
				formBuilder.AddComponentParameter(77, "ValueExpression", (Expression<Func<string>>)(() => User.Country));
				formBuilder.CloseComponent();

				formBuilder.OpenElement(79, "div");
				formBuilder.AddAttribute(80, "class", "d-flex align-items-center justify-content-end");
				formBuilder.AddAttribute(81, ScopeAttribute);

				// Shown only after a save and while nothing has been edited since; the next field
				// change marks the context modified and hides it.
				if (!Context.IsModified() && _profileSaved)
				{
					formBuilder.AddMarkupContent(82, "<i class=\"fa-regular fa-circle-check text-success\" b-fiyra4iz38></i>\r\n                        ");
					formBuilder.AddMarkupContent(83, "<div class=\"ms-1 me-3 text-success\" b-fiyra4iz38>Ændringer gemt</div>");
				}

				formBuilder.OpenElement(84, "button");
				formBuilder.AddAttribute(85, "type", "submit");
				formBuilder.AddAttribute(86, "class", "btn btn-primary");
				// The button stays disabled until some field has been reported as changed to the
				// context.
				formBuilder.AddAttribute(87, "disabled", !Context.IsModified());
				formBuilder.AddAttribute(88, ScopeAttribute);
				formBuilder.AddContent(89, "Gem");
				formBuilder.CloseElement();

				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}));
			builder.CloseComponent();

			builder.AddMarkupContent(90, "<div class=\"gray-band p-4 py-3\" b-fiyra4iz38><div class=\"d-flex flex-column gap-2\" b-fiyra4iz38><label b-fiyra4iz38>PROFILOPLYSNINGER KAN BENYTTES I SAGSBEHANDLINGEN</label>\r\n                <div b-fiyra4iz38><p b-fiyra4iz38>Vær opmærksom på, at de kontaktoplysninger, du angiver her, kan blive delt med relevante parter under sagsbehandlingen. Dette sikrer, at kontakten opretholdes effektivt i forhold til din sag.</p>\r\n                    <p class=\"mb-0\" b-fiyra4iz38>Dine data beskyttes, og kun nødvendige oplysninger deles med de involverede parter i sagsbehandlingen.</p></div></div></div>");
		}

		builder.CloseElement();
	}

	protected override async Task OnInitializedAsync()
	{
		// Blazor renders once while this is awaiting, which is why the render code must cope with
		// a null Context.
		await base.OnInitializedAsync();

		User = await _userService.GetUserProfileAsync();
		// The context tracks this exact object; if User were swapped later, the form would
		// validate and track the old one.
		Context = new EditContext(User);
	}

	protected override void OnAfterRender(bool firstRender)
	{
		base.OnAfterRender(firstRender);

		// The first render where Context exists is also the first where the CustomValidator
		// reference has been captured.
		if (Context != null && !_initialized)
		{
			_initialized = true;
			ValidateProfile();
			// Needed because validation messages added after rendering are not shown until the
			// component renders again.
			StateHasChanged();
		}
	}

	/// <summary>
	/// Called only after the EditContext's validators pass; the extra check covers the empty-email
	/// rule that they don't apply.
	/// </summary>
	private async Task HandleValidSubmit()
	{
		if (ValidateProfile())
		{
			// If this throws, the steps below are skipped, so the form stays modified and no saved
			// indicator appears.
			await _userService.UpdateUserProfileAsync(User);
			// Resetting the modified state is what disables the button and, with the flag below,
			// shows the saved message.
			Context.MarkAsUnmodified();
			_profileSaved = true;
		}
	}

	/// <summary>
	/// Returns false and shows a message on the email field when the email is empty; otherwise
	/// true, with no other checks.
	/// </summary>
	private bool ValidateProfile()
	{
		if (User.EmailIsEmpty)
		{
			_customValidator.DisplayError("Email", "E-mailadresse skal angives");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Copies all four parts of the chosen address onto the model in one step.
	/// </summary>
	private void UpdateAddress(AddressModel addressModel)
	{
		User.Address = addressModel.Address;
		User.City = addressModel.City;
		User.PostalCode = addressModel.PostalCode;
		User.Country = addressModel.Country;

		//We need to notify the fields that they have been changed otherwise the Context will keep the old values and won't allow save
		foreach (var fieldName in new[] { "Address", "City", "PostalCode", "Country" })
		{
			Context.NotifyFieldChanged(Context.Field(fieldName));
		}
	}

	private void CheckboxChanged()
	{
		//We need to notify the field that they have been changed otherwise the Context will keep the old values and won't allow save
		Context.NotifyFieldChanged(Context.Field("DisableEmailNotifications"));
	}
}
