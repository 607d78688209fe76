/*
 * Renders the form for adding or editing a dispensation approval: a request picker, an
 * approve/reject radio group and a comment box, each bound two-way to the model.
 * OnInitializedAsync fills the picker's option list before the first render. When adding, it
 * offers only requests that no existing approval in the case file points to. When editing, it
 * offers only the request already linked, and the picker is read-only. BuildRenderTree writes user
 * input straight back into Model through each component's ValueChanged callback.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards
{
    public class DispensationApprovalCaseCardForm : CaseCardForm<DispensationApprovalCaseCardModel>
    {
        /// <summary>
        /// Options for the request picker, read by BuildRenderTree. It starts as an empty list, so
        /// the edit branch in OnInitializedAsync can append to it directly.
        /// </summary>
        private IList<DispensationRequestCaseCardModel> _unapprovedRequests = new List<DispensationRequestCaseCardModel>();

        protected override Task OnInitializedAsync()
        {
            // In add mode, a request is kept if no approval's RequestCaseCardId equals its
            // CaseCardId. Example: requests A and B with one approval pointing to A leaves only B.
            // With no approvals, All is true for every request, so all of them are offered. In
            // edit mode, only the request whose id matches Model.RequestCaseCardId is added, so
            // the read-only picker can still show its title.
            if (EditMode == Shared.FormMode.AddNew)
                _unapprovedRequests = CaseFile.DispensationRequests
                    .Where(x => CaseFile.DispensationApprovals.All(y => y.RequestCaseCardId != x.CaseCardId))
                    .ToList();
            else
                _unapprovedRequests.Add(CaseFile.DispensationRequests.SingleOrDefault(x => x.CaseCardId == Model.RequestCaseCardId));

            // The base initialisation runs after the option list is built.
            return base.OnInitializedAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until a model is present, because every binding below dereferences
            // Model.
            if (Model is null)
                return;

            // Sequence numbers are fixed literals, as Blazor's diffing expects, so each must stay
            // constant for its call site. Gaps such as 14 and 23 do no harm.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column gap-3");

            builder.OpenComponent<SytenexInputSelect<DispensationRequestCaseCardModel, Guid?>>(2);
            builder.AddComponentParameter(3, "class", "col-6");
            // Options are matched to the bound value by CaseCardId, so Value must hold a request's
            // CaseCardId.
            builder.AddComponentParameter(4, "ValueSelector", new Func<DispensationRequestCaseCardModel, Guid?>(x => x.CaseCardId));
            builder.AddComponentParameter(5, "Label", "Anmodning");
            builder.AddComponentParameter(6, "AllOptions", (IEnumerable<DispensationRequestCaseCardModel>)_unapprovedRequests);
            builder.AddComponentParameter(7, "Placeholder", "Vælg anmodning");
            // The request can be chosen only when adding, so an existing approval cannot be moved
            // to a different request.
            builder.AddComponentParameter(8, "IsReadOnly", EditMode != FormMode.AddNew);
            builder.AddComponentParameter(9, "Value", Model.RequestCaseCardId);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => Model.RequestCaseCardId = value));
            // ValueExpression names the bound model property, which Blazor's input components use
            // to identify the field for validation.
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<Guid?>>)(() => Model.RequestCaseCardId));
            // Each option is shown by the request's Title. The nested fragment keeps its own
            // sequence number.
            builder.AddAttribute(12, "ItemTemplate", (RenderFragment<DispensationRequestCaseCardModel>)(request => content => content.AddContent(13, request.Title)));
            builder.CloseComponent();

            builder.OpenComponent<SytenexInputRadioGroup<bool?>>(15);
            builder.AddComponentParameter(16, "class", "col-4");
            // Only true and false are offered as choices. The selector also maps null to its own
            // pending label, which covers a model whose IsApproved is still unset.
            builder.AddComponentParameter(17, "Values", (IList<bool?>)new List<bool?> { true, false });
            builder.AddComponentParameter(18, "DisplayNameSelector", new Func<bool?, string>(x => x.HasValue ? (x.Value ? "Godkend" : "Afvis") : "Afventer godkendelse"));
            builder.AddComponentParameter(19, "Label", "Status");
            builder.AddComponentParameter(20, "Value", Model.IsApproved);
            builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => Model.IsApproved = value));
            builder.AddComponentParameter(22, "ValueExpression", (Expression<Func<bool?>>)(() => Model.IsApproved));
            builder.CloseComponent();

            // This component takes no class parameter, unlike the two controls above.
            builder.OpenComponent<SytenexInputTextArea>(24);
            builder.AddComponentParameter(25, "Label", "Kommentar");
            builder.AddComponentParameter(26, "Value", Model.Comment);
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.Comment = value));
            builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => Model.Comment));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
