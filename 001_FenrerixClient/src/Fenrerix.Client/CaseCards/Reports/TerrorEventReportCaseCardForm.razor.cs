/*
 * Renders an editable form for a terror-event report case card and binds each input two-way to the
 * inherited Model. The form is built by hand with RenderTreeBuilder: BuildRenderTree draws a date
 * input and two accordions, and each accordion's body is BuildDamageLocation or BuildLossEvent.
 * Those bodies use small helpers that each wrap one input in its own region, so the numbering
 * inside a helper can restart at 0. Validation runs through the EditContext of the cascaded
 * EditModal. Yes/no groups call back into TriggerValidation, and the cause checkboxes report
 * errors through a ValidationMessage bound to Model.Other.
 */
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;
using Fenrerix.Client.Shared;
using Fenrerix.Models.CaseCards.Reports;
using Fenrerix.Shared;
using Serilog;


namespace Fenrerix.Client.CaseCards.Reports;

/// <summary>
/// Every input passes Value, ValueChanged and ValueExpression. The setter lambda writes the new
/// value back into Model, and the expression tells the EditContext which model field the input
/// stands for.
/// </summary>
public class TerrorEventReportCaseCardForm : CaseCardForm<TerrorEventReportCaseCardModel>
{
    /// <summary>
    /// Supplied by the enclosing EditModal. TriggerValidation reads its Context, so that method
    /// fails with a null reference if the form is rendered outside such a modal.
    /// </summary>
    [CascadingParameter]
    public EditModal<TerrorEventReportCaseCardModel, TerrorEventReportCaseCardForm> EditModal { get; set; }

    /// <summary>
    /// Builds a FieldIdentifier from a property name on the context's model and raises a
    /// field-changed notification, so validators rerun for that one field. If the name matches no
    /// property, the notification still fires but no rule is keyed to it.
    /// </summary>
    public void TriggerValidation(string field)
    {
        EditModal.Context.NotifyFieldChanged(EditModal.Context.Field(field));
    }

    /// <summary>
    /// Writes a console line after every render, including the first, and then defers to the base
    /// implementation.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        Console.WriteLine("After Render");
        await base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// The sequence numbers here must stay constant for each call site across renders, because
    /// Blazor diffs render frames by sequence. Add new items with new, increasing numbers instead
    /// of renumbering existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-body d-flex flex-column gap-4");

        // The inspection date is a nullable DateTimeOffset, so the field can be left empty.
        builder.OpenComponent<SytenexInputDateTime<DateTimeOffset?>>(2);
        builder.AddComponentParameter(3, "Label", "Besigtigelsestidspunkt");
        builder.AddComponentParameter(4, "class", "col-6");
        builder.AddComponentParameter(5, "Value", Model.InspectionDate);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<DateTimeOffset?>(this, value => Model.InspectionDate = value));
        builder.AddComponentParameter(7, "ValueExpression", (Expression<Func<DateTimeOffset?>>)(() => Model.InspectionDate));
        builder.CloseComponent();

        // Each accordion is given a method group as its RenderFragment, so the body is only built
        // when the accordion renders its content.
        AddAccordion(builder, 8, "damageLocation", "Skadestedet", BuildDamageLocation);
        AddAccordion(builder, 9, "lossEvent", "Hændelsen", BuildLossEvent);

        builder.CloseElement();
    }

    /// <summary>
    /// Sequence numbers start again at 0 because this fragment renders inside the accordion's own
    /// region. They only need to be unique and fixed within this method.
    /// </summary>
    private void BuildDamageLocation(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.AddMarkupContent(2, "<h5>Generelle oplysninger om skadestedet</h5>");
        // Each yes/no answer is paired with a col-6 text area on the same row, where the follow-up
        // text is entered. The form shows the text area whether or not "ja" is chosen.
        AddYesNo(builder, 3, "Tilhører det skaderamte en momsregistreret virksomhed?",
            Model.IsVatRegistered, value => Model.IsVatRegistered = value, () => Model.IsVatRegistered);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-6");
        AddTextArea(builder, 6, "Hvis 'ja' er valgt, beskriv virksomhedens art",
            Model.CompanyType, value => Model.CompanyType = value, () => Model.CompanyType);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row");
        AddYesNo(builder, 9, "Kan jorden være blevet forurenet ved skaden?",
            Model.IsSoilContaminationFromDamagePossible, value => Model.IsSoilContaminationFromDamagePossible = value, () => Model.IsSoilContaminationFromDamagePossible);
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "col-6");
        AddTextArea(builder, 12, "Hvis 'ja' er valgt, giv en kort beskrivelse",
            Model.SoilContaminationDescription, value => Model.SoilContaminationDescription = value, () => Model.SoilContaminationDescription);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row");
        AddYesNo(builder, 15, "Er der sket et driftstab?",
            Model.HasThereBeenAnOperatingLoss, value => Model.HasThereBeenAnOperatingLoss = value, () => Model.HasThereBeenAnOperatingLoss);
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "col-6");
        AddTextArea(builder, 18, "Hvis 'ja' er valgt, beskriv overordnet omfanget",
            Model.OperatingLossDescription, value => Model.OperatingLossDescription = value, () => Model.OperatingLossDescription);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "row");
        builder.AddMarkupContent(21, "<h5>Spørgsmål om bygningens konstruktion</h5>");
        AddInt(builder, 22, "Opførelsesår",
            Model.ConstructionYear, value => Model.ConstructionYear = value, () => Model.ConstructionYear);
        // Unlike the year and floor count, the ground-floor area is bound as a string, so any text
        // is accepted here.
        builder.OpenComponent<SytenexInputText>(23);
        builder.AddComponentParameter(24, "Label", "Stue\u00ADetagens areal");
        builder.AddComponentParameter(25, "class", "col-6");
        builder.AddComponentParameter(26, "Value", Model.GroundFloorArea);
        builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.GroundFloorArea = value));
        builder.AddComponentParameter(28, "ValueExpression", (Expression<Func<string>>)(() => Model.GroundFloorArea));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "row");
        AddInt(builder, 31, "Antal etager",
            Model.NumberOfFloors, value => Model.NumberOfFloors = value, () => Model.NumberOfFloors);
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "row");
        builder.AddMarkupContent(34, "<h5>Spørgsmål om bygningens stand og lovlighed</h5>");
        AddYesNo(builder, 35, "Skønnes det, at bygningen\u00AD(/erne) er lovligt opført?",
            Model.IsLegallyBuilt, value => Model.IsLegallyBuilt = value, () => Model.IsLegallyBuilt);
        AddYesNo(builder, 36, "Skønnes det, at servitut\u00ADter og lokal\u00ADplaner er overholdt?",
            Model.RestrictionsAndPlansCompliedWith, value => Model.RestrictionsAndPlansCompliedWith = value, () => Model.RestrictionsAndPlansCompliedWith);
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "row");
        AddYesNo(builder, 39, "Skønnes det, at ulovlige forhold har været medvirkende årsag til skadens omfang?",
            Model.IllegalConditionsContributedToDamage, value => Model.IllegalConditionsContributedToDamage = value, () => Model.IllegalConditionsContributedToDamage);
        builder.CloseElement();

        // These four checkboxes bind to non-nullable bools. Unlike the yes/no groups, they cannot
        // stay unanswered.
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "d-flex flex-column");
        builder.AddMarkupContent(42, "<label class=\"form-label\">Skønnes det, at et eller flere af nedennævnte forhold har været medvirkende årsag til skaden, eller til at skaden er blevet større end ellers?</label>");
        AddCheckbox(builder, 43, "Forkert konstruktion eller udførsel",
            Model.FaultyConstruction, value => Model.FaultyConstruction = value, () => Model.FaultyConstruction);
        AddCheckbox(builder, 44, "Uegnede materialer",
            Model.UnsuitedMaterials, value => Model.UnsuitedMaterials = value, () => Model.UnsuitedMaterials);
        AddCheckbox(builder, 45, "Dårlig vedligeholdelse",
            Model.BadMaintenance, value => Model.BadMaintenance = value, () => Model.BadMaintenance);
        AddCheckbox(builder, 46, "Manglende tilsyn",
            Model.LackingSupervision, value => Model.LackingSupervision = value, () => Model.LackingSupervision);
        builder.CloseElement();

        AddTextAreaRow(builder, 47, "Øvrige bemærkninger og/eller uddybninger om bygningens konstruktion, placering m.v.",
            "Bemærkninger (uddybninger af skøn m.v.) - Én beskrivelse pr. bygning",
            Model.BuildingExplanatoryComments, value => Model.BuildingExplanatoryComments = value, () => Model.BuildingExplanatoryComments);
        AddTextAreaRow(builder, 48, "Generelt vedrørende motorkøretøjet/-erne",
            "Oplysninger om ejerform (ejer, arbejdsgiver, leaset)",
            Model.OwnershipDescription, value => Model.OwnershipDescription = value, () => Model.OwnershipDescription);
        // A null heading makes AddTextAreaRow leave out the h5, so this text area sits as a second
        // row under the ownership row above it.
        AddTextAreaRow(builder, 49, null,
            "Hvis der er tale om et køretøj, så indsæt oplysninger om registreringsnummer, stelnummer, om køretøjet indgår i moms-regnskab og anden relevant information (fabrikat, type, farve, årgang og kilometerstand ved skaden). Hvis der er flere køretøjer, skal du i stedet vedhæfte en samlet oversigt",
            Model.RelevantVehicleInformation, value => Model.RelevantVehicleInformation = value, () => Model.RelevantVehicleInformation);
        AddTextAreaRow(builder, 50, "Generelt vedrørende jernbanekøretøjet/-erne",
            "Data om jernbanekøretøjet (litra nr.)",
            Model.RailwayData, value => Model.RailwayData = value, () => Model.RailwayData);
        AddTextAreaRow(builder, 51, "Generelt vedrørende skibet/-ene",
            "Data om skibet (registreringsinformation)",
            Model.ShipData, value => Model.ShipData = value, () => Model.ShipData);
        AddTextAreaRow(builder, 52, "Øvrige bemærkninger og/eller uddybninger om genstanden/det skaderamte m.v.",
            "Bemærkninger (uddybninger af skøn m.v.)",
            Model.DamageExplanatoryComments, value => Model.DamageExplanatoryComments = value, () => Model.DamageExplanatoryComments);
    }

    /// <summary>
    /// Like BuildDamageLocation, this method numbers its frames from 0 because it renders inside
    /// the second accordion's region.
    /// </summary>
    private void BuildLossEvent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row ");
        builder.AddMarkupContent(2, "<h5>Generelle oplysninger om hændelsen</h5>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column");
        // The "at least one" rule is only shown in the label here. It is enforced by whatever
        // validator reports on Model.Other, whose message appears below the checkboxes.
        builder.AddMarkupContent(5, "<label class=\"form-label-required\">Årsag til skaden (vælg mindst én)</label>");
        AddCheckbox(builder, 6, "Nuklear (N)",
            Model.Nuclear, value => Model.Nuclear = value, () => Model.Nuclear);
        AddCheckbox(builder, 7, "Biologisk (B)",
            Model.Biological, value => Model.Biological = value, () => Model.Biological);
        AddCheckbox(builder, 8, "Kemisk (C)",
            Model.Chemical, value => Model.Chemical = value, () => Model.Chemical);
        AddCheckbox(builder, 9, "Radioaktiv (R)",
            Model.Radioactive, value => Model.Radioactive = value, () => Model.Radioactive);
        AddCheckbox(builder, 10, "Andet",
            Model.Other, value => Model.Other = value, () => Model.Other);
        // The ValidationMessage is tied to Model.Other, so any error keyed to that field appears
        // under the whole group of cause checkboxes. This includes an error about the group as a
        // whole.
        builder.OpenComponent<ValidationMessage<bool>>(11);
        builder.AddComponentParameter(12, "For", (Expression<Func<bool>>)(() => Model.Other));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "row ");
        builder.AddMarkupContent(15, "<h5>Øvrige bemærkninger og/eller uddybninger om hændelsesforløbet m.v. ved hændelsen</h5>");
        AddTextArea(builder, 16, "Bemærkninger (uddybninger af skøn m.v.)",
            Model.EventExplanatoryComments, value => Model.EventExplanatoryComments = value, () => Model.EventExplanatoryComments);
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps the body in Bootstrap accordion markup inside a region at the caller's sequence. The
    /// fixed numbers 0–13 therefore do not clash between the two accordions.
    /// </summary>
    private static void AddAccordion(RenderTreeBuilder builder, int sequence, string name, string title, RenderFragment body)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion");
        builder.AddAttribute(2, "id", $"{name}Accordion");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "accordion-item");
        // Every id comes from name. For name "lossEvent", the header id is "lossEvent", the button
        // targets "#lossEventCollapse", and the panel's parent is "#lossEventAccordion". Name and
        // title are placed into the markup string unescaped.
        builder.AddMarkupContent(5, $"<div class=\"accordion-header\" id=\"{name}\"><button class=\"accordion-button nested-accordion-btn\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{name}Collapse\" aria-expanded=\"true\" aria-controls=\"{name}Collapse\">\r\n                    {title}\r\n                </button></div>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "id", $"{name}Collapse");
        // "collapse show" makes the panel start expanded, which matches aria-expanded="true" on
        // the button.
        builder.AddAttribute(8, "class", "accordion-collapse collapse show");
        builder.AddAttribute(9, "aria-labelledby", name);
        builder.AddAttribute(10, "data-bs-parent", $"#{name}Accordion");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "accordion-body d-flex flex-column gap-4");
        // Passing a RenderFragment to AddContent runs the body inside its own region at sequence
        // 13, so the body's own numbering is separate.
        builder.AddContent(13, body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a Ja/Nej button group for a nullable bool. Null means neither button is selected.
    /// </summary>
    private void AddYesNo(RenderTreeBuilder builder, int sequence, string label, bool? value, Action<bool?> setter, Expression<Func<bool?>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexInputButtonGroup<bool?>>(0);
        // Only the two non-null values are offered, so the selector below always gets a value and
        // never reads a missing one.
        builder.AddComponentParameter(1, "Values", new List<bool?> { true, false });
        builder.AddComponentParameter(2, "DisplayNameSelector", (Func<bool?, string>)(x => x.Value ? "Ja" : "Nej"));
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "class", "col-6");
        // Hands the group a way to ask this form to revalidate a named field through
        // TriggerValidation.
        builder.AddComponentParameter(5, "TriggerValidationCallback", EventCallback.Factory.Create<string>(this, TriggerValidation));
        builder.AddComponentParameter(6, "Value", value);
        // EventCallback is created with this form as its receiver, so the form re-renders after
        // the setter updates Model.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool?>(this, setter));
        builder.AddComponentParameter(8, "ValueExpression", expression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void AddTextArea(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setter, Expression<Func<string>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexInputTextArea>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, setter));
        builder.AddComponentParameter(4, "ValueExpression", expression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Puts one text area in its own row, with an optional h5 heading above it.
    /// </summary>
    private void AddTextAreaRow(RenderTreeBuilder builder, int sequence, string heading, string label, string value, Action<string> setter, Expression<Func<string>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        // If heading is null, sequence 2 is not emitted. Skipping a sequence number is allowed,
        // because numbers only need to increase within the region.
        if (heading != null)
        {
            builder.AddMarkupContent(2, $"<h5>{heading}</h5>");
        }
        // The text area gets sequence 3 inside this region, and AddTextArea opens a region of its
        // own around it.
        AddTextArea(builder, 3, label, value, setter, expression);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds a nullable int input in a col-6 column. An empty input maps to null rather than 0.
    /// </summary>
    private void AddInt(RenderTreeBuilder builder, int sequence, string label, int? value, Action<int?> setter, Expression<Func<int?>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexInputInt>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "class", "col-6");
        builder.AddComponentParameter(3, "Value", value);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int?>(this, setter));
        builder.AddComponentParameter(5, "ValueExpression", expression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Binds a plain bool checkbox. Its ValueExpression lets validation messages attach to the
    /// checkbox's field.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setter, Expression<Func<bool>> expression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexInputCheckbox>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, setter));
        builder.AddComponentParameter(4, "ValueExpression", expression);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
