/*
 * Builds the edit form for a water-event report case card directly as a Blazor render tree, with
 * no markup. BuildRenderTree emits an inspection-date input and two collapsible accordion
 * sections. The section bodies come from BuildDamageLocation and BuildLossEvent, which are passed
 * in as RenderFragment delegates. Every field goes through AddInput or AddYesNo, which bind a
 * component's Value, ValueChanged and ValueExpression to one Model property, so edits write
 * straight back to the model. Each helper wraps its output in a region, so the sequence numbers
 * inside restart at zero without clashing with the caller's numbers.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards.Reports;

namespace Fenrerix.Client.CaseCards.Reports
{
    public partial class WaterEventReportCaseCardForm : CaseCardForm<WaterEventReportCaseCardModel>
    {
        /// <summary>
        /// Sequence numbers here and in the builders below are fixed literals. Blazor's diffing
        /// matches output across renders by these numbers, so each call site must keep its own
        /// constant rather than computing one in a loop or counter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-4");

            // The two generic arguments are the component type and the bound property's type.
            // TValue must match the property exactly (DateTimeOffset? here), or the setter lambda
            // and the value expression will not compile.
            AddInput<SytenexInputDateTime<DateTimeOffset?>, DateTimeOffset?>(builder, 2,
                "Besigtigelsestidspunkt", "col-6",
                Model.InspectionDate, value => Model.InspectionDate = value, () => Model.InspectionDate);

            // The method group converts to RenderFragment because its signature takes a single
            // RenderTreeBuilder. Its body renders inside the accordion's region, so its own
            // numbering from 0 cannot collide with sequence 3 or 4 here.
            AddAccordion(builder, 3, "damageLocation", "Skadestedet", BuildDamageLocation);
            AddAccordion(builder, 4, "lossEvent", "Hændelsen", BuildLossEvent);

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the damage-location questions as Bootstrap rows, each holding up to two col-6
        /// controls, with h5 headings between groups of questions.
        /// </summary>
        private void BuildDamageLocation(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddMarkupContent(2, "<h5>Spørgsmål om skadestedets placering i terræn</h5>");
            AddInput<SytenexInputInt, int?>(builder, 3,
                "Afstand fra skadestedet til hav\u200B/sø\u200B/vandløb (i mtr.)", "col-6",
                Model.DistanceToWater, value => Model.DistanceToWater = value, () => Model.DistanceToWater);
            AddYesNo(builder, 4,
                "Skønnes bygningen at ligge uden for dige (foran diget)?",
                Model.OutsideDike, value => Model.OutsideDike = value, () => Model.OutsideDike);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            AddYesNo(builder, 7,
                "Er evt. erhvervs\u00ADløsøre placeret 10 cm over gulv\u200B/terræn?",
                Model.ChattelCommercialAboveTerrain, value => Model.ChattelCommercialAboveTerrain = value, () => Model.ChattelCommercialAboveTerrain);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "row");
            builder.AddMarkupContent(10, "<h5>Spørgsmål om bygningens konstruktion</h5>");
            AddInput<SytenexInputInt, int?>(builder, 11,
                "Opførelsesår", "col-6",
                Model.ConstructionYear, value => Model.ConstructionYear = value, () => Model.ConstructionYear);
            AddInput<SytenexInputText, string?>(builder, 12,
                "Stue\u00ADetagens areal", "col-6",
                Model.GroundFloorArea, value => Model.GroundFloorArea = value, () => Model.GroundFloorArea);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");
            AddInput<SytenexInputInt, int?>(builder, 15,
                "Antal etager", "col-6",
                Model.NumberOfFloors, value => Model.NumberOfFloors = value, () => Model.NumberOfFloors);
            AddYesNo(builder, 16,
                "Findes der en kælder?",
                Model.HasBasement, value => Model.HasBasement = value, () => Model.HasBasement);
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row");
            builder.AddMarkupContent(19, "<h5>Spørgsmål om bygningens stand og lovlighed</h5>");
            AddYesNo(builder, 20,
                "Skønnes det, at bygningen\u00AD(/erne) er lovligt opført?",
                Model.IsLegallyBuilt, value => Model.IsLegallyBuilt = value, () => Model.IsLegallyBuilt);
            AddYesNo(builder, 21,
                "Skønnes det, at servitut\u00ADter og lokal\u00ADplaner er overholdt?",
                Model.RestrictionsAndPlansCompliedWith, value => Model.RestrictionsAndPlansCompliedWith = value, () => Model.RestrictionsAndPlansCompliedWith);
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row");
            AddYesNo(builder, 24,
                "Skønnes det, at ulovlige forhold har været medvirkende årsag til skadens omfang?",
                Model.IllegalConditionsContributedToDamage, value => Model.IllegalConditionsContributedToDamage = value, () => Model.IllegalConditionsContributedToDamage);
            builder.CloseElement();

            // The contributing-cause checkboxes stack vertically in a flex column under one shared
            // label. Each checkbox passes a null cssClass, so AddInput sends no class parameter,
            // and each binds a non-nullable bool.
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "d-flex flex-column");
            builder.AddMarkupContent(27, "<label class=\"form-label\">Skønnes det, at et eller flere af nedennævnte forhold har været medvirkende årsag til skaden, eller til at skaden er blevet større end ellers?</label>");
            AddInput<SytenexInputCheckbox, bool>(builder, 28,
                "Forkert konstruktion eller udførsel", null,
                Model.FaultyConstruction, value => Model.FaultyConstruction = value, () => Model.FaultyConstruction);
            AddInput<SytenexInputCheckbox, bool>(builder, 29,
                "Uegnede materialer", null,
                Model.UnsuitedMaterials, value => Model.UnsuitedMaterials = value, () => Model.UnsuitedMaterials);
            AddInput<SytenexInputCheckbox, bool>(builder, 30,
                "Dårlig vedligeholdelse", null,
                Model.BadMaintenance, value => Model.BadMaintenance = value, () => Model.BadMaintenance);
            AddInput<SytenexInputCheckbox, bool>(builder, 31,
                "Manglende tilsyn", null,
                Model.LackingSupervision, value => Model.LackingSupervision = value, () => Model.LackingSupervision);
            builder.CloseElement();

            // The textarea sits outside any row, directly in the accordion body's flex column, so
            // it spans the full width.
            AddInput<SytenexInputTextArea, string?>(builder, 32,
                "Øvrige bemærkninger og/eller uddybninger om bygningens konstruktion, placering mv.", null,
                Model.BuildingExplanatoryComments, value => Model.BuildingExplanatoryComments = value, () => Model.BuildingExplanatoryComments);
        }

        /// <summary>
        /// Renders the event questions in the same row layout, starting with a required group of
        /// flood-cause checkboxes.
        /// </summary>
        private void BuildLossEvent(RenderTreeBuilder builder)
        {
            // This outer row stays open until after the checkbox column, so the flex column below
            // is nested inside it.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row align-items-end");
            builder.AddMarkupContent(2, "<h5>Generelle oplysninger om hændelsen</h5>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "d-flex flex-column");
            builder.AddMarkupContent(5, "<label class=\"form-label-required\">Årsag til oversvømmelsen (vælgt mindst én)</label>");
            AddInput<SytenexInputCheckbox, bool>(builder, 6,
                "Kloakopstuvning (alle opstigende væsker fra afløsbs\u00ADinstallationen)", null,
                Model.SewageBackup, value => Model.SewageBackup = value, () => Model.SewageBackup);
            AddInput<SytenexInputCheckbox, bool>(builder, 7,
                "Opstigende grundvand", null,
                Model.RisingGroundwater, value => Model.RisingGroundwater = value, () => Model.RisingGroundwater);
            AddInput<SytenexInputCheckbox, bool>(builder, 8,
                "Fjord / Hav", null,
                Model.FjordOrSea, value => Model.FjordOrSea = value, () => Model.FjordOrSea);
            AddInput<SytenexInputCheckbox, bool>(builder, 9,
                "Sø / Vandløb", null,
                Model.LakeOrStream, value => Model.LakeOrStream = value, () => Model.LakeOrStream);
            AddInput<SytenexInputCheckbox, bool>(builder, 10,
                "Regnvand", null,
                Model.Rainwater, value => Model.Rainwater = value, () => Model.Rainwater);
            AddInput<SytenexInputCheckbox, bool>(builder, 11,
                "Andet", null,
                Model.OtherReason, value => Model.OtherReason = value, () => Model.OtherReason);
            // This is the group's only ValidationMessage, and it is tied to OtherReason. Any
            // validation message recorded for that field therefore appears under the whole group.
            // The component's type argument must match the bool expression passed as For.
            builder.OpenComponent<ValidationMessage<bool>>(12);
            // The cast is needed because AddComponentParameter takes an object, and a lambda has
            // no type until it is given a target delegate or expression type.
            builder.AddComponentParameter(13, "For", (Expression<Func<bool>>)(() => Model.OtherReason));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the row opened with sequence 0.
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row");
            AddInput<SytenexInputInt, int?>(builder, 16,
                "Vandstand i bygningen(/lign.) under hændelse (i cm)", "col-6",
                Model.WaterLevel, value => Model.WaterLevel = value, () => Model.WaterLevel);
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row");
            builder.AddMarkupContent(19, "<h5>Spørgsmål om skadelidtes handlinger før/under hændelsen</h5>");
            AddYesNo(builder, 20,
                "Skønnes det, at skadelidte forud for hændelsen har forsømt at træffe rimelige foranstaltninger, der ville have begrænset skadens omfang?",
                Model.InjuredPartyNeglectedPreventionMeasuresBeforeEvent, value => Model.InjuredPartyNeglectedPreventionMeasuresBeforeEvent = value, () => Model.InjuredPartyNeglectedPreventionMeasuresBeforeEvent);
            AddYesNo(builder, 21,
                "Skønnes det, at skadelidte har placeret beskadiget løsøre på steder, hvor skadelidte burde vide, at der var særlig risiko for skade?",
                Model.InjuredPartyPlacedChattelRiskily, value => Model.InjuredPartyPlacedChattelRiskily = value, () => Model.InjuredPartyPlacedChattelRiskily);
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row");
            AddYesNo(builder, 24,
                "Skønnes det, at skadelidte under hændelsen har forsømt at træffe rimelige foranstaltninger, der ville have begrænset skadens omfang?",
                Model.InjuredPartyNeglectedPreventionMeasuresDuringEvent, value => Model.InjuredPartyNeglectedPreventionMeasuresDuringEvent = value, () => Model.InjuredPartyNeglectedPreventionMeasuresDuringEvent);
            AddYesNo(builder, 25,
                "Skønnes det, at skadelidte har foretaget handlinger, som vedkommende vidste eller burde vide ville øge risikoen for skaden?",
                Model.InjuredPartyKnowinglyIncreasedRiskOfDamage, value => Model.InjuredPartyKnowinglyIncreasedRiskOfDamage = value, () => Model.InjuredPartyKnowinglyIncreasedRiskOfDamage);
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "row");
            AddInput<SytenexInputTextArea, string?>(builder, 28,
                "Øvrige bemærkninger og/eller uddybning om hændelsesforløb mv. ved hændelsen", null,
                Model.EventExplanatoryComments, value => Model.EventExplanatoryComments = value, () => Model.EventExplanatoryComments);
            builder.CloseElement();
        }

        /// <summary>
        /// Static helper that derives every id from name. For example, "lossEvent" yields the
        /// header id lossEvent, the wrapper id lossEventAccordion and the panel id
        /// lossEventCollapse, which the button targets as #lossEventCollapse. Names must therefore
        /// be unique on the page, or the toggles will hit the wrong panel.
        /// </summary>
        private static void AddAccordion(RenderTreeBuilder builder, int sequence, string name, string title, RenderFragment body)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion");
            builder.AddAttribute(2, "id", $"{name}Accordion");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "accordion-item");
            // The header is emitted as one markup block, so title is inserted as HTML rather than
            // as escaped text. aria-expanded="true" matches the panel's initial "show" class.
            builder.AddMarkupContent(5,
                $"<div class=\"accordion-header\" id=\"{name}\"><button class=\"accordion-button nested-accordion-btn\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{name}Collapse\" aria-expanded=\"true\" aria-controls=\"{name}Collapse\">\r\n                    {title}\r\n                </button></div>");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "id", $"{name}Collapse");
            // "collapse show" makes the section start expanded.
            builder.AddAttribute(8, "class", "accordion-collapse collapse show");
            builder.AddAttribute(9, "aria-labelledby", name);
            // data-bs-parent ties the panel to its own single-item wrapper, so opening one section
            // does not collapse the other.
            builder.AddAttribute(10, "data-bs-parent", $"#{name}Accordion");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "accordion-body d-flex flex-column gap-4");
            // AddContent with a RenderFragment invokes the delegate at this point, placing the
            // section body inside accordion-body.
            builder.AddContent(13, body);
            builder.CloseElement();

            // These three closes end the collapse panel, the accordion-item and the accordion
            // wrapper, in that order. Each one pairs with an OpenElement above.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a two-choice button group bound to a nullable bool, with the choices in the
        /// order true then false and shown as Ja and Nej. Layout is always col-6.
        /// </summary>
        private void AddYesNo(RenderTreeBuilder builder, int sequence, string label, bool? value, Action<bool?> setValue, Expression<Func<bool?>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SytenexInputButtonGroup<bool?>>(0);
            builder.AddComponentParameter(1, "Values", new List<bool?> { true, false });
            builder.AddComponentParameter(2, "DisplayNameSelector", (Func<bool?, string>)(x => x!.Value ? "Ja" : "Nej"));
            builder.AddComponentParameter(3, "Label", label);
            builder.AddComponentParameter(4, "class", "col-6");
            // Passes the component a callback into TriggerValidation, which notifies the
            // EditContext of the matching modal by field name.
            builder.AddComponentParameter(5, "TriggerValidationCallback", EventCallback.Factory.Create<string>(this, TriggerValidation));
            builder.AddComponentParameter(6, "Value", value);
            // Creating the callback with this as the receiver makes Blazor re-render this form
            // after the setter runs. Without it, the other bound fields would not refresh.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool?>(this, setValue));
            // The expression identifies which model property the component edits, which is how
            // Blazor input components link a field to validation state.
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Generic binder for any input component. TComponent must accept Label, Value,
        /// ValueChanged and ValueExpression parameters, plus class when cssClass is given. TValue
        /// must equal the bound property's type.
        /// </summary>
        private void AddInput<TComponent, TValue>(RenderTreeBuilder builder, int sequence, string label, string? cssClass, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression)
            where TComponent : IComponent
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TComponent>(0);
            builder.AddComponentParameter(1, "Label", label);
            // When cssClass is null, sequence 2 is simply skipped. This is fine because the
            // numbers are fixed per call site and do not need to be contiguous.
            if (cssClass != null)
            {
                builder.AddComponentParameter(2, "class", cssClass);
            }
            builder.AddComponentParameter(3, "Value", value);
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.AddComponentParameter(5, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
