/*
 * Builds a creditor case card edit form directly into the Blazor render tree. Once the card is
 * approved or deactivated, every input is read-only. When the creditor is marked foreign, only the
 * domestic identity and address panel becomes read-only. On initialization the form reads the
 * current user's id from the cascaded authentication state and sets a lock reason. For locked
 * cards it also disables submit on the cascaded edit modal and shows the reason in its footer.
 * Inputs write straight back into Model. Picking an address fills four fields at once and tells
 * the modal which fields changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models;
using Fenrerix.Models.CaseCards;
using System.Linq.Expressions;
using System.Security.Claims;

namespace Fenrerix.Client.CaseCards
{
    /// <summary>
    /// Edit form for CreditorCaseCardModel. It relies on two cascaded values: the surrounding edit
    /// modal and the authentication state.
    /// </summary>
    public class CreditorCaseCardForm : CaseCardForm<CreditorCaseCardModel>
    {
        /// <summary>
        /// Used without a null check in UpdateAddress, and for locked cards in OnInitializedAsync.
        /// Those paths need the form to be rendered inside such a modal.
        /// </summary>
        [CascadingParameter] public EditModal<CreditorCaseCardModel, CreditorCaseCardForm>? EditModal { get; set; }
        /// <summary>
        /// Awaited by CheckCreatingUser to read the signed-in user's claims.
        /// </summary>
        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }

        /// <summary>
        /// Copied from Model.IsDeactivated during initialization.
        /// </summary>
        public bool _isDeactivated = false;
        /// <summary>
        /// Null while the card is editable. Otherwise it holds the Danish lock reason, which is
        /// used as the form tooltip and the modal footer text.
        /// </summary>
        public string? _EditDisabledReason;

        /// <summary>
        /// True when the user who created the card is the current user. It chooses between the two
        /// pending status texts.
        /// </summary>
        private bool _userIsCreatingCaseworker;
        /// <summary>
        /// Parsed from the NameIdentifier claim in CheckCreatingUser.
        /// </summary>
        private Guid _userId;

        /// <summary>
        /// Sequence numbers are fixed literals, one per source position, so Blazor's diffing can
        /// match frames between renders. Keep them constant and unique if fields are added.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Renders nothing until a model is available.
            if (Model is null)
                return;

            var isLocked = Model.IsApproved || Model.IsDeactivated;
            // Example: a foreign card that is not approved keeps Name, Comment and the foreign
            // toggle editable, while CPR, CVR and the address fields are read-only.
            var isDomesticLocked = Model.IsForeign || isLocked;

            builder.OpenElement(0, "div");
            // When unlocked the conditional yields null, so the class list is just the flex
            // classes.
            builder.AddAttribute(1, "class", (isLocked ? "form-control-disabled negative-margin" : null) + " d-flex flex-column gap-3");
            builder.AddAttribute(2, "data-bs-toggle", "tooltip");
            builder.AddAttribute(3, "data-bs-placement", "top");
            // The tooltip text is set only when locked, using the reason prepared in
            // OnInitializedAsync.
            builder.AddAttribute(4, "title", isLocked ? _EditDisabledReason : null);

            // The creator, approver and status row is shown for existing cards only, not when
            // adding a new one.
            if (EditMode != FormMode.AddNew)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "modal-body d-flex flex-column gap-3 form-control");
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "row");

                builder.OpenComponent<SytenexDisplayField>(9);
                builder.AddComponentParameter(10, "Label", "Oprettet af");
                builder.AddComponentParameter(11, "class", "col-4");
                // Shows empty content if the card has no creation transaction.
                builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, Model.CreatedTransaction?.UserName)));
                builder.CloseComponent();

                builder.OpenComponent<SytenexDisplayField>(14);
                builder.AddComponentParameter(15, "Label", "Godkendt af");
                builder.AddComponentParameter(16, "class", "col-4");
                builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content => content.AddContent(18, Model.ApprovedTransaction?.UserName)));
                builder.CloseComponent();

                builder.OpenComponent<SytenexDisplayField>(19);
                builder.AddComponentParameter(20, "Label", "Status");
                builder.AddComponentParameter(21, "class", "col-4");
                // The checks run in priority order: deactivated wins over approved, and only an
                // unapproved, active card shows a pending text. That pending text depends on
                // whether the current user created it.
                builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(content => content.AddContent(23,
                    Model.IsDeactivated ? "Deaktiveret"
                    : Model.IsApproved ? "Godkendt"
                    : _userIsCreatingCaseworker ? "Afventer anden sagsbehandlers godkendelse"
                    : "Afventer godkendelse")));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<SytenexInputText>(24);
            builder.AddComponentParameter(25, "Label", "Navn");
            builder.AddComponentParameter(26, "IsReadOnly", isLocked);
            builder.AddComponentParameter(27, "Value", Model.Name);
            // Each input pairs a ValueChanged callback that writes the new value into Model with
            // an expression naming the same property.
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Name = value));
            builder.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => Model.Name));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputTextArea>(30);
            builder.AddComponentParameter(31, "Label", "Kommentar");
            builder.AddComponentParameter(32, "IsReadOnly", isLocked);
            builder.AddComponentParameter(33, "Value", Model.Comment);
            builder.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(35, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "row d-flex");
            builder.OpenComponent<SytenexInputRadioGroup<bool>>(38);
            // Offers exactly two options, true and false, labelled through DisplayNameSelector.
            builder.AddComponentParameter(39, "Values", (IList<bool>)new List<bool> { true, false });
            builder.AddComponentParameter(40, "DisplayNameSelector", new Func<bool, string>(x => x ? "Ja" : "Nej"));
            builder.AddComponentParameter(41, "Label", "Er kreditor udenlandsk?");
            builder.AddComponentParameter(42, "class", "col-6");
            builder.AddComponentParameter(43, "IsReadOnly", isLocked);
            builder.AddComponentParameter(44, "Value", Model.IsForeign);
            builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.IsForeign = value));
            builder.AddComponentParameter(46, "ValueExpression", (Expression<Func<bool>>)(() => Model.IsForeign));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(47, "div");
            // Marking the creditor foreign greys out this whole panel and adds a tooltip. The
            // fields stay rendered but become read-only through isDomesticLocked.
            builder.AddAttribute(48, "class", "modal-body d-flex flex-column gap-3 form-control " + (Model.IsForeign ? "form-control-disabled" : null));
            builder.AddAttribute(49, "data-bs-toggle", "tooltip");
            builder.AddAttribute(50, "data-bs-placement", "top");
            builder.AddAttribute(51, "title", Model.IsForeign ? "Disse felter kan kun udfyldes for danske kreditorer." : null);

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "row");

            builder.OpenComponent<SytenexInputText>(54);
            builder.AddComponentParameter(55, "class", "col-6");
            builder.AddComponentParameter(56, "Label", "CPR-nummer");
            // Every field in this panel is required only for domestic creditors. Switching
            // IsForeign on lifts the requirement on the next render.
            builder.AddComponentParameter(57, "IsRequired", !Model.IsForeign);
            builder.AddComponentParameter(58, "IsReadOnly", isDomesticLocked);
            builder.AddComponentParameter(59, "Value", Model.Cpr);
            builder.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Cpr = value));
            builder.AddComponentParameter(61, "ValueExpression", (Expression<Func<string>>)(() => Model.Cpr));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputText>(62);
            builder.AddComponentParameter(63, "class", "col-6");
            builder.AddComponentParameter(64, "Label", "CVR-nummer");
            builder.AddComponentParameter(65, "IsRequired", !Model.IsForeign);
            builder.AddComponentParameter(66, "IsReadOnly", isDomesticLocked);
            builder.AddComponentParameter(67, "Value", Model.Cvr);
            builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Cvr = value));
            builder.AddComponentParameter(69, "ValueExpression", (Expression<Func<string>>)(() => Model.Cvr));
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenComponent<SytenexAddressInput>(70);
            builder.AddComponentParameter(71, "Label", "Adresse");
            // Choosing a suggested address goes through UpdateAddress and fills several fields.
            // Typed text only updates Address through ValueChanged.
            builder.AddComponentParameter(72, "AddressChosen", EventCallback.Factory.Create<AddressModel>(this, UpdateAddress));
            builder.AddComponentParameter(73, "IsReadOnly", isDomesticLocked);
            builder.AddComponentParameter(74, "IsRequired", !Model.IsForeign);
            builder.AddComponentParameter(75, "Value", Model.Address);
            builder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Address = value));
            builder.AddComponentParameter(77, "ValueExpression", (Expression<Func<string>>)(() => Model.Address));
            builder.CloseComponent();

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "row");

            builder.OpenComponent<SytenexInputText>(80);
            builder.AddComponentParameter(81, "class", "col-4");
            builder.AddComponentParameter(82, "Label", "Postnummer");
            builder.AddComponentParameter(83, "IsReadOnly", isDomesticLocked);
            builder.AddComponentParameter(84, "IsRequired", !Model.IsForeign);
            builder.AddComponentParameter(85, "Value", Model.PostalCode);
            builder.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.PostalCode = value));
            builder.AddComponentParameter(87, "ValueExpression", (Expression<Func<string>>)(() => Model.PostalCode));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputText>(88);
            builder.AddComponentParameter(89, "class", "col-8");
            builder.AddComponentParameter(90, "Label", "By");
            builder.AddComponentParameter(91, "IsReadOnly", isDomesticLocked);
            builder.AddComponentParameter(92, "IsRequired", !Model.IsForeign);
            builder.AddComponentParameter(93, "Value", Model.City);
            builder.AddComponentParameter(94, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.City = value));
            builder.AddComponentParameter(95, "ValueExpression", (Expression<Func<string>>)(() => Model.City));
            builder.CloseComponent();

            builder.CloseElement();

            builder.OpenComponent<SytenexInputText>(96);
            builder.AddComponentParameter(97, "Label", "Land");
            builder.AddComponentParameter(98, "IsReadOnly", isDomesticLocked);
            builder.AddComponentParameter(99, "IsRequired", !Model.IsForeign);
            builder.AddComponentParameter(100, "Value", Model.Country);
            builder.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Country = value));
            builder.AddComponentParameter(102, "ValueExpression", (Expression<Func<string>>)(() => Model.Country));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Copies the chosen address into the four model fields. It then passes their property
        /// names to the modal so the modal can refresh those fields.
        /// </summary>
        private async Task UpdateAddress(AddressModel addressModel)
        {
            Model.Address = addressModel.Address;
            Model.City = addressModel.City;
            Model.PostalCode = addressModel.PostalCode;
            Model.Country = addressModel.Country;

            // nameof yields the plain property names, e.g. "PostalCode", not the full path.
            string[] fieldNames =
            {
                nameof(Model.Address),
                nameof(Model.City),
                nameof(Model.PostalCode),
                nameof(Model.Country),
            };

            // Without this call the modal would not be told that City, PostalCode and Country
            // changed outside their own inputs.
            EditModal.UpdateModal(fieldNames);
        }

        /// <summary>
        /// The base initialization runs first. The rest is skipped if Model is still null.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            if (Model is null)
                return;
            _isDeactivated = Model.IsDeactivated;
            // Deactivation is checked before approval, so a card that is both shows the
            // deactivated reason.
            _EditDisabledReason = Model.IsDeactivated ? "Kreditoren er deaktiveret og kan derfor ikke redigeres." : Model.IsApproved ? "Kreditoren er godkendt og kan derfor ikke redigeres." : null;

            // Must run before the creator comparison below, because it sets _userId.
            await CheckCreatingUser();

            if (Model.IsApproved || Model.IsDeactivated)
            {
                // Locked cards cannot be submitted. RefreshState re-renders the modal, because its
                // state was changed from this child component.
                EditModal.DisableSubmit = true;
                EditModal.FooterText = _EditDisabledReason;
                EditModal.RefreshState();
            }

            // Example: a card created by the current user's id gives true. A card with no
            // CreatedTransaction compares null with the id and gives false.
            _userIsCreatingCaseworker = Model.CreatedTransaction?.UserId == _userId;
        }

        /// <summary>
        /// Reads the current user's id from the authentication state into _userId.
        /// </summary>
        private async Task CheckCreatingUser()
        {
            var currentUserClaims = (await AuthenticationStateTask).User.Claims.ToList();
            // Single throws if there is no NameIdentifier claim or more than one. Guid.Parse
            // throws if the claim value is not a GUID. Either failure aborts initialization.
            _userId = Guid.Parse(currentUserClaims.Single(x => x.Type == ClaimTypes.NameIdentifier).Value);
        }

    }
}
