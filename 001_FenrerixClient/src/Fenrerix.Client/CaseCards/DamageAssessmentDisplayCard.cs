/*
 * Renders a read-only view of a damage assessment case card inside a DisplayCard: four header
 * fields, an item table whose columns depend on whether the damage type is a building type, a
 * total row, and edit and delete actions for local assessors on non-historic cards.
 * OnParametersSet recomputes the edit and delete lock state from other case cards in the same case
 * file (caseworker approvals, injured-party hearings and their approvals, expenses) before each
 * render. RenderEditActions then reads that state. Deletion goes through the injected CRUD API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;

namespace Fenrerix.Client.CaseCards
{
    public class DamageAssessmentDisplayCard : CaseCardComponent<DamageAssessmentCaseCardModel>
    {
        /// <summary>
        /// Edit lock flag, set by DisableEdit on every parameter set; it also disables attachment
        /// changes in the surrounding DisplayCard.
        /// </summary>
        private bool _disableEdit;
        private bool _disableDelete;
        /// <summary>
        /// Reason shown in place of the edit actions while editing is locked; empty when editing is
        /// allowed.
        /// </summary>
        private string _disableEditText;
        /// <summary>
        /// Prompt shown by the delete command: either a confirmation question or the heading for
        /// the list of blocking reasons.
        /// </summary>
        private string _deleteText;

        [Inject]
        private ICaseFileService CaseFileService { get; set; } = default!;

        [Inject]
        private ICaseCardCrudApi<DamageAssessmentCaseCardModel> _damageAssessmentCrudApi { get; set; } = default!;

        /// <summary>
        /// Cleared and refilled in place by DisableDelete, so the list instance passed to the
        /// delete command stays the same across renders.
        /// </summary>
        private IList<string> _disableDeleteReasons = new List<string>();
        /// <summary>
        /// The same command instance goes to both the delete command component and the edit button.
        /// </summary>
        public DelegateCommand EditCommand { get; } = new DelegateCommand();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", CaseCard);
            builder.AddComponentParameter(2, "DisableAttachmentModification", _disableEdit);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderContent);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-column gap-2");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "row mb-2");
            // AddDisplayField uses four sequence numbers, so the header fields start at 8, 12, 16
            // and 20 to keep every sequence number unique and fixed in the source.
            AddDisplayField(builder, 8, "col-4", "Skade", field =>
            {
                field.OpenElement(0, "a");
                // Links to the damaged object case card, which is addressed by the case file
                // number and DamagedObjectCaseCardId.
                field.AddAttribute(1, "href", "/sager/" + CaseFile.CaseFileNumber + "/anmeldelse/" + CaseCard.DamagedObjectCaseCardId.ToString());
                field.AddContent(2, CaseCard.Title);
                field.CloseElement();
            });
            // InspectionDate is read with Value, so the card must have a date set when it renders.
            AddDisplayField(builder, 12, "col-4", "Besigtigelsesdato", field => field.AddContent(0, CaseCard.InspectionDate.Value.ToSytenexDate()));
            AddDisplayField(builder, 16, "col-2", "Moms", field => field.AddContent(0, VatString()));
            AddDisplayField(builder, 20, "col-2", "Status", field => field.AddContent(0, StatusString()));
            builder.CloseElement();

            builder.OpenElement(30, "table");
            builder.AddAttribute(31, "class", "table table-bordered");

            builder.OpenElement(32, "thead");
            builder.OpenElement(33, "tr");
            // Building assessments get nine columns (Enhed plus Heraf materialer); other types get
            // eight (Anskaffet år instead). The body cells and the total row's colspan must match
            // these counts.
            builder.AddMarkupContent(34, "<th>Beskrivelse</th><th>Kategori</th><th>Antal</th>");
            if (IsBuildingAssessment)
            {
                builder.AddMarkupContent(35, "<th>Enhed</th>");
            }
            builder.AddMarkupContent(36, "<th>Pris/stk.</th><th>Nyværdi i alt</th>");
            if (IsBuildingAssessment)
            {
                builder.AddMarkupContent(37, "<th>Heraf materialer</th>");
            }
            else
            {
                builder.AddMarkupContent(38, "<th>Anskaffet år</th>");
            }
            builder.AddMarkupContent(39, "<th>Værdi&#x00AD;forringelse</th><th>Skades&#x00AD;opgørelse</th>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "tbody");
            // Each row uses sequences 41 to 68, sized to what each helper consumes (two for a
            // plain cell, three for a number cell). The same numbers repeat per iteration, which
            // Blazor accepts inside a loop.
            foreach (var item in CaseCard.DamageAssessmentItems)
            {
                builder.OpenElement(41, "tr");
                AddCell(builder, 42, item.Description);
                AddCell(builder, 44, item.Category);
                AddNumberCell(builder, 46, item.Quantity?.ToString("N2"));
                if (IsBuildingAssessment)
                {
                    AddCell(builder, 49, item.Unit);
                }
                AddNumberCell(builder, 51, item.UnitAquisitionCost.ToString("N2"));
                AddNumberCell(builder, 54, item.ItemAquisitionCost.ToString("N2"));
                if (IsBuildingAssessment)
                {
                    AddNumberCell(builder, 57, item.MaterialsCost?.ToString("N2"));
                }
                else
                {
                    AddNumberCell(builder, 60, item.AquisitionYear?.ToString("D0"));
                }
                // RelativeDepreciation is held as a percentage, so it is divided by 100 before
                // percent formatting: 25 becomes 0.25, shown as 25.00 % in the current culture's
                // style. When it is null, the cell stays empty.
                AddNumberCell(builder, 63, (item.RelativeDepreciation / 100m)?.ToString("P2"));
                AddNumberCell(builder, 66, item.ItemLoss.ToString("N2"));
                builder.CloseElement();
            }

            builder.OpenElement(69, "tr");
            builder.AddAttribute(70, "class", "fw-bold");
            builder.OpenElement(71, "td");
            // The label cell spans every column except the last: 8 of 9 for buildings and 7 of 8
            // otherwise. This puts TotalLoss under the Skadesopgørelse column.
            builder.AddAttribute(72, "colspan", IsBuildingAssessment ? 8 : 7);
            builder.AddAttribute(73, "class");
            builder.AddContent(74, "Total");
            builder.CloseElement();
            AddNumberCell(builder, 75, CaseCard.TotalLoss.ToString("N2"));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Historic cards never show edit or delete actions. For current cards, the actions
            // render only for users holding the LocalAssessor role in this case file.
            if (!IsHistoricCard)
            {
                builder.OpenComponent<CaseFileAuthorizeView>(80);
                builder.AddComponentParameter(81, "CaseFileRoles", (CaseFileRole?)CaseFileRole.LocalAssessor);
                builder.AddAttribute(82, "ChildContent", (RenderFragment)RenderEditActions);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        private void RenderEditActions(RenderTreeBuilder builder)
        {
            // When editing is locked, only the reason text renders, and the delete command is
            // hidden as well.
            if (_disableEdit)
            {
                builder.OpenElement(0, "div");
                builder.AddContent(1, _disableEditText);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex justify-content-end");

            // Delete availability, prompt and reasons come from the fields filled by
            // DisableDelete. The Delete callback runs the actual removal.
            builder.OpenComponent<SytenexDeleteCaseCardCommand<DamageAssessmentCaseCardModel, DamageAssessmentCaseCardForm>>(4);
            builder.AddComponentParameter(5, "Command", EditCommand);
            builder.AddComponentParameter(6, "CaseCardId", (Guid?)CaseCard.CaseCardId);
            builder.AddComponentParameter(7, "DialogTitle", "Redigér skadesopgørelse");
            builder.AddComponentParameter(8, "Delete", EventCallback.Factory.Create<DamageAssessmentCaseCardModel>(this, Delete));
            builder.AddComponentParameter(9, "DeleteButtonText", "Slet skadesopgørelse");
            builder.AddComponentParameter(10, "DisableDelete", _disableDelete);
            builder.AddComponentParameter(11, "DeleteWarningText", _deleteText);
            builder.AddComponentParameter(12, "DisableDeleteReasons", _disableDeleteReasons);
            builder.CloseComponent();

            builder.OpenComponent<SytenexCommandButton>(13);
            builder.AddComponentParameter(14, "class", "btn btn-primary");
            builder.AddComponentParameter(15, "Command", (ICommand)EditCommand);
            // A closed case disables the edit button even when editing is otherwise allowed.
            builder.AddComponentParameter(16, "Disabled", CaseFile.CaseClosed);
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(button =>
                button.AddMarkupContent(0, "<i class=\"fa-duotone fa-pencil\"></i> <span>Redigér</span>")));
            builder.CloseComponent();

            builder.CloseElement();
        }

        /// <summary>
        /// Consumes sequence numbers sequence through sequence + 3. Callers space their calls by
        /// four.
        /// </summary>
        private static void AddDisplayField(RenderTreeBuilder builder, int sequence, string cssClass, string label, RenderFragment content)
        {
            builder.OpenComponent<SytenexDisplayField>(sequence);
            builder.AddComponentParameter(sequence + 1, "class", cssClass);
            builder.AddComponentParameter(sequence + 2, "Label", label);
            builder.AddAttribute(sequence + 3, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Consumes sequence and sequence + 1.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, object value)
        {
            builder.OpenElement(sequence, "td");
            builder.AddContent(sequence + 1, value);
            builder.CloseElement();
        }

        /// <summary>
        /// Right-aligned cell that consumes sequence through sequence + 2. A null text gives an
        /// empty cell.
        /// </summary>
        private static void AddNumberCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", "text-end");
            builder.AddContent(sequence + 2, text);
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Both lock states are rebuilt from the current CaseFile and CaseCard on every
            // parameter change, before the render that reads them.
            DisableEdit();
            DisableDelete();

            base.OnParametersSet();
        }

        private void DisableEdit()
        {
            // Only an approval card with IsApproved true counts here; a null IsApproved is treated
            // as not approved.
            var hasApprovedCaseWorkerAssessment = this.CaseFile.CaseWorkerAssessmentApprovalCaseCards.Any(x => x.DamageAssessmentCaseCardId == this.CaseCard.CaseCardId && x.IsApproved.GetValueOrDefault());

            // Only the first injured-party hearing linked to this card is considered.
            var injuredPartyHearing = this.CaseFile
                .InjuredPartyAssessmentHearingCaseCards
                .FirstOrDefault(x => x.DamageAssessmentCaseCardId != null && x.DamageAssessmentCaseCardId == this.CaseCard.CaseCardId);

            // Uses that hearing's approval card. If there is no matching approval, or IsApproved
            // is null, the result is false.
            var hasApprovedInjuredPartyHearing = this.CaseFile
                .InjuredPartyAssessmentHearingApprovalCaseCards
                .FirstOrDefault(x => x.InjuredPartyAssessmentHearingCaseCardId == injuredPartyHearing?.CaseCardId)?.IsApproved ?? false;

            // The combined case is tested first, because either single-party branch below would
            // otherwise return with a narrower message.
            if (hasApprovedCaseWorkerAssessment && hasApprovedInjuredPartyHearing)
            {
                _disableEditText = "Skadesopgørelsen er godkendt af sagsbehandler og skadelidte og kan derfor ikke redigeres.";
                _disableEdit = true;
                return;
            }

            if (hasApprovedCaseWorkerAssessment)
            {
                _disableEditText = "Skadesopgørelsen er godkendt af sagsbehandler og kan derfor ikke redigeres.";
                _disableEdit = true;
                return;
            }

            if (hasApprovedInjuredPartyHearing)
            {
                _disableEditText = "Skadesopgørelsen er godkendt af skadelidte og kan derfor ikke redigeres.";
                _disableEdit = true;
                return;
            }

            // Resets both values so a card that was locked earlier becomes editable again once the
            // approvals are gone.
            _disableEditText = "";
            _disableEdit = false;
        }

        private void DisableDelete()
        {
            // Starts empty on each call, so reasons from an earlier parameter set do not pile up.
            _disableDeleteReasons.Clear();

            var hasFees = this.CaseFile.ExpenseCaseCards.Any(x => x.DamageAssessmentCaseCardId != null && x.DamageAssessmentCaseCardId == this.CaseCard.CaseCardId);
            var hasInjuredPartyAssessmentHearing = this.CaseFile.InjuredPartyAssessmentHearingCaseCards.Any(x => x.DamageAssessmentCaseCardId != null && x.DamageAssessmentCaseCardId == this.CaseCard.CaseCardId);
            var hasFeeLocalAssessor = this.CaseCard.HasFeeLocalAssessor;
            // Unlike DisableEdit, any linked caseworker approval card blocks deletion, whether or
            // not it is approved.
            var hasCaseWorkerApproval = this.CaseFile.CaseWorkerAssessmentApprovalCaseCards.Any(x => x.DamageAssessmentCaseCardId != null && x.DamageAssessmentCaseCardId == this.CaseCard.CaseCardId);

            // Any one of the four conditions blocks deletion. For example, a linked expense card
            // alone sets _disableDelete and adds one reason.
            if (hasFees || hasInjuredPartyAssessmentHearing || hasFeeLocalAssessor || hasCaseWorkerApproval)
            {
                _deleteText = "Skadesopgørelsen kan ikke slettes af følgende årsager:";
                _disableDelete = true;

            }
            else
            {
                _deleteText = "Vil du slette skadesopgørelsen?";
                _disableDelete = false;
            }

            // Reasons are added in a fixed order (hearing, approval, expenses, assessor fee). The
            // list stays empty when deletion is allowed.
            if (hasInjuredPartyAssessmentHearing)
            {
                _disableDeleteReasons.Add("Skadesopgørelsen er i partshøring");
            }
            if (hasCaseWorkerApproval)
            {
                _disableDeleteReasons.Add("Der findes en sagsbehandlers godkendelse for skadesopgørelsen");
            }
            if (hasFees)
            {
                _disableDeleteReasons.Add("Der findes en eller flere omkostninger for skadesopgørelsen");
            }
            if (hasFeeLocalAssessor)
            {
                _disableDeleteReasons.Add("Der er anmodet om godtgørelse til taksatoren for skadesopgørelsen");
            }
        }

        private string VatString()
        {
            // VatIncluded is read with Value, so it must be set. True shows Inklusive, false shows
            // Eksklusive.
            return !CaseCard.VatIncluded.Value ? "Eksklusive" : "Inklusive";
        }

        private string StatusString()
        {
            // A null IsCompleted is shown as Kladde (draft), the same as false.
            return !CaseCard.IsCompleted.GetValueOrDefault() ? "Kladde" : "Færdig";
        }

        private async Task Delete(DamageAssessmentCaseCardModel model)
        {
            // Deletes by the current case file id and this card's CaseCardId, not by any id taken
            // from the model argument.
            await _damageAssessmentCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }
        /// <summary>
        /// True for the three building damage types. It adds the Enhed column, swaps acquisition
        /// year for materials cost, and widens the total row's colspan by one.
        /// </summary>
        public bool IsBuildingAssessment
        {
            get
            {
                var damageType = CaseCard.DamageType;
                if (damageType == DamageType.Building ||
                    damageType == DamageType.BuildingOwnerBuilding ||
                    damageType == DamageType.FacilityBuilding)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
