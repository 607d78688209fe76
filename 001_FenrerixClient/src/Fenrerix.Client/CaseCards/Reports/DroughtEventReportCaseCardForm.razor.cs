/*
 * Renders the editing form for a drought event report case card, building the Blazor render tree
 * by hand instead of from Razor markup. BuildRenderTree emits the modal body with an inspection
 * time field and two collapsible sections. The contents of those sections come from
 * BuildDamageLocationBody and BuildLossEventBody, which are passed into AddAccordion. Every field
 * goes through AddBoundInput or AddYesNoGroup, which wire a model property the way two-way binding
 * does: a value, a setter callback and an expression, so the edit context can track and validate
 * that property. Yes/no groups report back through TriggerValidation, which relies on the
 * EditModal cascaded from the enclosing modal.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Fenrerix.Client.Services;
using Fenrerix.Client.Shared;

namespace Fenrerix.Client.CaseCards.Reports;

/// <summary>
/// Model comes from CaseCardForm, and every getter and setter lambda below reads and writes it
/// directly, so each edit lands on that instance as soon as an input raises ValueChanged.
/// </summary>
public class DroughtEventReportCaseCardForm : CaseCardForm<Fenrerix.Models.CaseCards.Reports.DroughtEventReportCaseCardModel>
{
    /// <summary>
    /// Cascaded from the enclosing EditModal. TriggerValidation dereferences it, so a yes/no group
    /// asking for validation fails with a NullReferenceException if this form is rendered without
    /// that cascade.
    /// </summary>
    [CascadingParameter]
    public EditModal<Fenrerix.Models.CaseCards.Reports.DroughtEventReportCaseCardModel, DroughtEventReportCaseCardForm> EditModal { get; set; }

    [Inject]
    private ICaseFileService _caseFileService { get; set; }

    /// <summary>
    /// Resolves the name against the edit context's own model, so "HasBasement" becomes a
    /// FieldIdentifier of that model plus that name. NotifyFieldChanged then marks the field
    /// modified and raises OnFieldChanged, so validation for just that field runs and its messages
    /// refresh.
    /// </summary>
    public void TriggerValidation(string field)
    {
        EditContext context = EditModal.Context;
        FieldIdentifier fieldIdentifier = EditModal.Context.Field(field);
        context.NotifyFieldChanged(fieldIdentifier);
    }

    /// <summary>
    /// Sequence numbers are literal constants in source order, which lets Blazor's diff match
    /// frames between renders. Each helper call consumes a single number here and numbers its own
    /// frames inside a region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-4");
        // DateTimeOffset? lets the inspection time stay empty instead of holding a default date.
        AddBoundInput<SytenexInputDateTime<DateTimeOffset?>, DateTimeOffset?>(builder, 2, "Besigtigelsestidspunkt", "col-6", Model.InspectionDate, value => Model.InspectionDate = value, () => Model.InspectionDate);
        builder.AddMarkupContent(3, "\r\n\r\n    ");
        // The name is the prefix of the accordion's element ids, so each accordion on the page
        // needs a distinct one, here damageLocation and lossEvent.
        AddAccordion(builder, 4, "damageLocation", "Skadestedet", BuildDamageLocationBody);
        builder.AddMarkupContent(5, "\r\n\r\n    ");
        AddAccordion(builder, 6, "lossEvent", "Hændelsen", BuildLossEventBody);
        builder.CloseElement();
    }

    /// <summary>
    /// Runs only inside the region AddAccordion opens around the body, so its sequence numbers
    /// restart at 0 without clashing with BuildRenderTree's.
    /// </summary>
    private void BuildDamageLocationBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.AddMarkupContent(2, "<h5>Spørgsmål om bygningens konstruktion</h5>\r\n                        ");
        // int? lets the year stay blank rather than showing 0.
        AddBoundInput<SytenexInputInt, int?>(builder, 3, "Opførelsesår", "col-6", Model.ConstructionYear, value => Model.ConstructionYear = value, () => Model.ConstructionYear);
        builder.AddMarkupContent(4, "\r\n                        ");
        AddBoundInput<SytenexInputText, string>(builder, 5, "Stue\u00ADetagens areal", "col-6", Model.GroundFloorArea, value => Model.GroundFloorArea = value, () => Model.GroundFloorArea);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\r\n\r\n                    ");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        AddBoundInput<SytenexInputInt, int?>(builder, 9, "Antal etager", "col-6", Model.NumberOfFloors, value => Model.NumberOfFloors = value, () => Model.NumberOfFloors);
        builder.AddMarkupContent(10, "\r\n                        ");
        // HasBasement is a bool?, so until a button is chosen it holds null rather than a default
        // answer.
        AddYesNoGroup(builder, 11, "Findes der en kælder?", Model.HasBasement, value => Model.HasBasement = value, () => Model.HasBasement);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n\r\n                    ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row");
        builder.AddMarkupContent(15, "<h5>Spørgsmål om bygningens stand og lovlighed</h5>\r\n                        ");
        AddYesNoGroup(builder, 16, "Skønnes det, at bygningen\u00AD(/erne) er lovligt opført?", Model.IsLegallyBuilt, value => Model.IsLegallyBuilt = value, () => Model.IsLegallyBuilt);
        builder.AddMarkupContent(17, "\r\n                        ");
        AddYesNoGroup(builder, 18, "Skønnes det, at servitut\u00ADter og lokal\u00ADplaner er overholdt?", Model.RestrictionsAndPlansCompliedWith, value => Model.RestrictionsAndPlansCompliedWith = value, () => Model.RestrictionsAndPlansCompliedWith);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n\r\n                    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "row");
        AddYesNoGroup(builder, 22, "Skønnes det, at ulovlige forhold har været medvirkende årsag til skadens omfang?", Model.IllegalConditionsContributedToDamage, value => Model.IllegalConditionsContributedToDamage = value, () => Model.IllegalConditionsContributedToDamage);
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n\r\n                    ");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "d-flex flex-column");
        // These four flags are plain bool checkboxes, so any combination, including none, can be
        // stored. Passing null for cssClass gives them no column class, so they stack in the flex
        // column.
        builder.AddMarkupContent(26, "<label class=\"form-label\">Skønnes det, at et eller flere af nedennævnte forhold har været medvirkende årsag til skaden, eller til at skaden er blevet større end ellers?</label>\r\n                        ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 27, "Forkert konstruktion eller udførsel", null, Model.FaultyConstruction, value => Model.FaultyConstruction = value, () => Model.FaultyConstruction);
        builder.AddMarkupContent(28, "\r\n                        ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 29, "Uegnede materialer", null, Model.UnsuitedMaterials, value => Model.UnsuitedMaterials = value, () => Model.UnsuitedMaterials);
        builder.AddMarkupContent(30, "\r\n                        ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 31, "Dårlig vedligeholdelse", null, Model.BadMaintenance, value => Model.BadMaintenance = value, () => Model.BadMaintenance);
        builder.AddMarkupContent(32, "\r\n                        ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 33, "Manglende tilsyn", null, Model.LackingSupervision, value => Model.LackingSupervision = value, () => Model.LackingSupervision);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n                    ");

        // Sits outside any row div, directly in the accordion body after the checkbox column.
        AddBoundInput<SytenexInputTextArea, string>(builder, 35, "Øvrige bemærkninger og/eller uddybninger om bygningens konstruktion, placering mv.", null, Model.BuildingExplanatoryComments, value => Model.BuildingExplanatoryComments = value, () => Model.BuildingExplanatoryComments);
    }

    /// <summary>
    /// Like BuildDamageLocationBody, this is called only through AddAccordion's inner region, so
    /// its numbering also starts at 0.
    /// </summary>
    private void BuildLossEventBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.AddMarkupContent(2, "<h5>Generelle oplysninger om hændelsen</h5>\r\n\r\n                        ");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column");
        // The label is styled as required, yet all three causes are plain bools that can all be
        // false. The ValidationMessage below shows only messages recorded against OtherCauses.
        builder.AddMarkupContent(5, "<label class=\"form-label-required\">Årsag til skaden (vælg mindst én)</label>\r\n                            ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 6, "Tørke", null, Model.Drought, value => Model.Drought = value, () => Model.Drought);
        builder.AddMarkupContent(7, "\r\n                            ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 8, "Rystelser fra byggearbejde", null, Model.ConstructionVibrations, value => Model.ConstructionVibrations = value, () => Model.ConstructionVibrations);
        builder.AddMarkupContent(9, "\r\n                            ");
        AddBoundInput<SytenexInputCheckbox, bool>(builder, 10, "Andre årsager", null, Model.OtherCauses, value => Model.OtherCauses = value, () => Model.OtherCauses);
        builder.AddMarkupContent(11, "\r\n                            ");
        // ValidationMessage needs a For expression naming the field. Casting the lambda to
        // Expression<Func<bool>> makes the compiler build an expression tree instead of a
        // delegate.
        builder.OpenComponent<ValidationMessage<bool>>(12);
        builder.AddComponentParameter(13, "For", (Expression<Func<bool>>)(() => Model.OtherCauses));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n                    ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");
        // Nothing ties this field's display to OtherCauses being ticked, so the explanation box is
        // always shown.
        AddBoundInput<SytenexInputTextArea, string>(builder, 17, "Uddybning af andre årsager", null, Model.OtherCausesComment, value => Model.OtherCausesComment = value, () => Model.OtherCausesComment);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n\r\n                    ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "row");
        builder.AddMarkupContent(21, "<h5>Spørgsmål om skadelidtes handlinger før/under hændelsen</h5>\r\n                        ");
        AddYesNoGroup(builder, 22, "Skønnes det, at skadelidte forud for hændelsen har forsømt at træffe rimelige foranstaltninger, der ville have begrænset skadens omfang?", Model.InjuredPartyNeglectedPreventionMeasuresBeforeEvent, value => Model.InjuredPartyNeglectedPreventionMeasuresBeforeEvent = value, () => Model.InjuredPartyNeglectedPreventionMeasuresBeforeEvent);
        builder.AddMarkupContent(23, "\r\n                        ");
        AddYesNoGroup(builder, 24, "Skønnes det, at skadelidte under hændelsen har forsømt at træffe rimelige foranstaltninger, der ville have begrænset skadens omfang?", Model.InjuredPartyNeglectedPreventionMeasuresDuringEvent, value => Model.InjuredPartyNeglectedPreventionMeasuresDuringEvent = value, () => Model.InjuredPartyNeglectedPreventionMeasuresDuringEvent);
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n  \r\n                    ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "row");
        AddYesNoGroup(builder, 28, "Skønnes det, at skadelidte har foretaget handlinger, som vedkommende vidste eller burde vide ville øge risikoen for skaden?", Model.InjuredPartyKnowinglyIncreasedRiskOfDamage, value => Model.InjuredPartyKnowinglyIncreasedRiskOfDamage = value, () => Model.InjuredPartyKnowinglyIncreasedRiskOfDamage);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n                    ");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "row");
        AddBoundInput<SytenexInputTextArea, string>(builder, 32, "Øvrige bemærkninger og/eller uddybning om hændelsesforløb mv. ved hændelsen", null, Model.EventExplanatoryComments, value => Model.EventExplanatoryComments = value, () => Model.EventExplanatoryComments);
        builder.CloseElement();
    }

    /// <summary>
    /// Builds a Bootstrap accordion with one item. For name "lossEvent" it emits container id
    /// lossEventAccordion, header id lossEvent and panel id lossEventCollapse, and the header
    /// button targets the panel through data-bs-target and aria-controls. The panel starts expanded
    /// ("collapse show" with aria-expanded true). data-bs-parent points at its own container, so
    /// toggling one section leaves the other accordion untouched.
    /// </summary>
    private static void AddAccordion(RenderTreeBuilder builder, int sequence, string name, string title, Action<RenderTreeBuilder> buildBody)
    {
        // The outer region takes the caller's single sequence number. The inner region around
        // buildBody gives the body builder a fresh numbering scope.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion");
        builder.AddAttribute(2, "id", $"{name}Accordion");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "accordion-item");
        // name and title are interpolated straight into this string, so the whole header is a
        // single markup frame rather than separate element frames.
        builder.AddMarkupContent(5, $"<div class=\"accordion-header\" id=\"{name}\"><button class=\"accordion-button nested-accordion-btn\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{name}Collapse\" aria-expanded=\"true\" aria-controls=\"{name}Collapse\">\r\n                    {title}\r\n                </button></div>\r\n            ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "id", $"{name}Collapse");
        builder.AddAttribute(8, "class", "accordion-collapse collapse show");
        builder.AddAttribute(9, "aria-labelledby", name);
        builder.AddAttribute(10, "data-bs-parent", $"#{name}Accordion");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "accordion-body d-flex flex-column gap-4");
        builder.OpenRegion(13);
        buildBody(builder);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddBoundInput<TComponent, TValue>(RenderTreeBuilder builder, int sequence, string label, string cssClass, TValue value, Action<TValue> setValue, Expression<Func<TValue>> valueExpression)
        where TComponent : Microsoft.AspNetCore.Components.IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TComponent>(0);
        builder.AddComponentParameter(1, "Label", label);
        // A null cssClass adds no class parameter at all. Skipping sequence 2 is harmless because
        // numbers only need to rise in source order.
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

    /// <summary>
    /// Renders a bool? property as a two-option group offering true and false, always in a col-6
    /// column.
    /// </summary>
    private void AddYesNoGroup(RenderTreeBuilder builder, int sequence, string label, bool? value, Action<bool?> setValue, Expression<Func<bool?>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexInputButtonGroup<bool?>>(0);
        builder.AddComponentParameter(1, "Values", (IList<bool?>)new List<bool?> { true, false });
        // Maps true to "Ja" and false to "Nej". The selector reads x.Value, so it depends on
        // receiving only the non-null entries listed in Values.
        builder.AddComponentParameter(2, "DisplayNameSelector", new Func<bool?, string>(x => x.Value ? "Ja" : "Nej"));
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "class", "col-6");
        // Wraps TriggerValidation so the group can ask for one field, named by string, to be
        // validated against the cascaded modal's edit context.
        builder.AddComponentParameter(5, "TriggerValidationCallback", EventCallback.Factory.Create<string>(this, new Action<string>(TriggerValidation)));
        builder.AddComponentParameter(6, "Value", value);
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool?>(this, setValue));
        builder.AddComponentParameter(8, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
