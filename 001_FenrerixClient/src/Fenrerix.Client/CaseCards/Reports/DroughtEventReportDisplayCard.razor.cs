/*
 * Renders a read-only view of a drought event report case card by building the Blazor render tree
 * by hand instead of from Razor markup. BuildRenderTree wraps everything in a DisplayCard, and
 * BuildCardBody fills it with a header row, two collapsible accordion sections
 * (BuildDamageLocation and BuildLossEvent) and, for non-historic cards, an edit/delete command
 * area. The static helpers AddRow, AddAccordion, AddTextField and AddReportField, plus the
 * instance helper AddCheckbox, each open a region, so every caller numbers its own frames from
 * zero. EditCommand is one shared instance handed to both the delete component and the edit
 * button.
 */
using System;
using System.Linq.Expressions;
using Fenrerix.Client.Commands;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.CaseCards.Reports;
using Fenrerix.Client.Shared;
using Fenrerix.Domain.Core;
using Fenrerix.Client.Shared.CaseFile;

namespace Fenrerix.Client.CaseCards.Reports;
public class DroughtEventReportDisplayCard() : CaseCardComponent<DroughtEventReportCaseCardModel>
{
    /// <summary>
    /// A single instance is passed to both SytenexDeleteCaseCardCommand and SytenexCommandButton in
    /// BuildCommands, so the two components are handed the same command object.
    /// </summary>
    public DelegateCommand EditCommand = new();

    [Inject]
    private ICaseCardCrudApi<DroughtEventReportCaseCardModel> CaseCardCrudApi { get; set; }

    /// <summary>
    /// Header text for the inspection time: the fixed fallback literal when the card is not yet set
    /// or has no InspectionDate, otherwise the date formatted by ToSytenexDateWithTime.
    /// </summary>
    string _dateString
    {
        get
        {
            if (CaseCard == null || !CaseCard.InspectionDate.HasValue)
            {
                return "Ikke angivet";
            }

            return CaseCard.InspectionDate.Value.ToSytenexDateWithTime();
        }
    }
    /// <summary>
    /// Used as the Delete callback in BuildCommands; the model argument is not read, and the ids
    /// come from the current CaseFile and CaseCard instead.
    /// </summary>
    async Task Delete(DroughtEventReportCaseCardModel model)
    {
        await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DisplayCard>(0);
        // The card itself is handed to DisplayCard, and the body below is passed as its
        // ChildContent render fragment.
        builder.AddComponentParameter(1, "CaseCard", CaseCard);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildCardBody);
        builder.CloseComponent();
    }

    void BuildCardBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column gap-4");

        // Sequence numbers 2, 3 and 4 at this level stay the same on every render, which lets
        // Blazor's diff match each row and accordion to its earlier frames.
        AddRow(builder, 2, row =>
        {
            AddTextField(row, 0, "Besigtigelsestidspunkt", _dateString);
            // The null-conditional yields null when there is no LastChangeTransaction, and that
            // null is passed on to AddTextField as the text.
            AddTextField(row, 1, "Taksator", CaseCard.LastChangeTransaction?.UserName);
        });

        AddAccordion(builder, 3, "damageLocationDisplay", "Skadestedet", BuildDamageLocation);
        AddAccordion(builder, 4, "lossEventDisplay", "Hændelsen", BuildLossEvent);

        // Historic cards get no command area, so they can't be edited or deleted from this view;
        // otherwise the commands are wrapped in an authorize view limited to the LocalAssessor
        // role.
        if (!IsHistoricCard)
        {
            builder.OpenComponent<CaseFileAuthorizeView>(5);
            // The role is cast to the nullable enum type so the parameter value has that type.
            builder.AddComponentParameter(6, "CaseFileRoles", (CaseFileRole?)CaseFileRole.LocalAssessor);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildCommands);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    void BuildDamageLocation(RenderTreeBuilder builder)
    {
        AddRow(builder, 0, row =>
        {
            row.AddMarkupContent(0, "<h5>Spørgsmål om bygningens konstruktion</h5>");
            AddReportField<SytenexReportIntDisplayField>(row, 1, "Opførelsesår", CaseCard.ConstructionYear);
            AddReportField<SytenexReportStringDisplayField>(row, 2, "Stue\u00ADetagens areal", CaseCard.GroundFloorArea);
        });

        AddRow(builder, 1, row =>
        {
            AddReportField<SytenexReportIntDisplayField>(row, 0, "Antal etager", CaseCard.NumberOfFloors);
            AddReportField<SytenexReportBoolDisplayField>(row, 1, "Findes der en kælder?", CaseCard.HasBasement);
        });

        AddRow(builder, 2, row =>
        {
            row.AddMarkupContent(0, "<h5>Spørgsmål om bygningens stand og lovlighed</h5>");
            AddReportField<SytenexReportBoolDisplayField>(row, 1, "Skønnes det, at bygningen\u00AD(/erne) er lovligt opført?", CaseCard.IsLegallyBuilt);
            AddReportField<SytenexReportBoolDisplayField>(row, 2, "Skønnes det, at servitut\u00ADter og lokal\u00ADplaner er overholdt?", CaseCard.RestrictionsAndPlansCompliedWith);
        });

        AddRow(builder, 3, row =>
        {
            AddReportField<SytenexReportBoolDisplayField>(row, 0, "Skønnes det, at ulovlige forhold har været medvirkende årsag til skadens omfang?", CaseCard.IllegalConditionsContributedToDamage);
        });

        // The four checkboxes are stacked in a flex column under one shared question label rather
        // than being placed in a grid row.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex flex-column");
        builder.AddMarkupContent(6, "<label class=\"form-label\">Skønnes det, at et eller flere af nedennævnte forhold har været medvirkende årsag til skaden, eller til at skaden er blevet større end ellers?</label>");
        // Each checkbox gets the current value, a setter that writes back into CaseCard, and an
        // expression pointing at the same property.
        AddCheckbox(builder, 7, "Forkert konstruktion eller udførsel", CaseCard.FaultyConstruction, value => CaseCard.FaultyConstruction = value, () => CaseCard.FaultyConstruction);
        AddCheckbox(builder, 8, "Uegnede materialer", CaseCard.UnsuitedMaterials, value => CaseCard.UnsuitedMaterials = value, () => CaseCard.UnsuitedMaterials);
        AddCheckbox(builder, 9, "Dårlig vedligeholdelse", CaseCard.BadMaintenance, value => CaseCard.BadMaintenance = value, () => CaseCard.BadMaintenance);
        AddCheckbox(builder, 10, "Manglende tilsyn", CaseCard.LackingSupervision, value => CaseCard.LackingSupervision = value, () => CaseCard.LackingSupervision);
        builder.CloseElement();

        // Passing null as cssClass makes AddReportField leave out the class parameter entirely, so
        // this text area gets no column class, unlike the default "col-6".
        AddReportField<SytenexReportTextAreaDisplayField>(builder, 11, "Øvrige bemærkninger og/eller uddybninger om bygningens konstruktion, placering mv.", CaseCard.BuildingExplanatoryComments, null);
    }

    void BuildLossEvent(RenderTreeBuilder builder)
    {
        AddRow(builder, 0, row =>
        {
            row.AddMarkupContent(0, "<h5>Generelle oplysninger om hændelsen</h5>");
            row.OpenElement(1, "div");
            row.AddAttribute(2, "class", "d-flex flex-column");
            row.AddMarkupContent(3, "<label class=\"form-label\">Årsag til skaden (eventuelt flere)</label>");
            AddCheckbox(row, 4, "Tørke", CaseCard.Drought, value => CaseCard.Drought = value, () => CaseCard.Drought);
            AddCheckbox(row, 5, "Rystelser fra byggearbejde", CaseCard.ConstructionVibrations, value => CaseCard.ConstructionVibrations = value, () => CaseCard.ConstructionVibrations);
            AddCheckbox(row, 6, "Andre årsager", CaseCard.OtherCauses, value => CaseCard.OtherCauses = value, () => CaseCard.OtherCauses);
            row.CloseElement();
        });

        AddRow(builder, 1, row =>
        {
            // "col-12" lets the text area span the whole row instead of the default half width.
            AddReportField<SytenexReportTextAreaDisplayField>(row, 0, "Uddybning af andre årsager", CaseCard.OtherCausesComment, "col-12");
        });

        AddRow(builder, 2, row =>
        {
            row.AddMarkupContent(0, "<h5>Spørgsmål om skadelidtes handlinger før/under hændelsen</h5>");
            AddReportField<SytenexReportBoolDisplayField>(row, 1, "Skønnes det, at skadelidte forud for hændelsen har forsømt at træffe rimelige foranstaltninger, der ville have begrænset skadens omfang?", CaseCard.InjuredPartyNeglectedPreventionMeasuresBeforeEvent);
        });

        AddRow(builder, 3, row =>
        {
            AddReportField<SytenexReportBoolDisplayField>(row, 0, "Skønnes det, at skadelidte under hændelsen har forsømt at træffe rimelige foranstaltninger, der ville have begrænset skadens omfang?", CaseCard.InjuredPartyNeglectedPreventionMeasuresDuringEvent);
            AddReportField<SytenexReportBoolDisplayField>(row, 1, "Skønnes det, at skadelidte har foretaget handlinger, som vedkommende vidste eller burde vide ville øge risikoen for skaden?", CaseCard.InjuredPartyKnowinglyIncreasedRiskOfDamage);
        });

        AddRow(builder, 4, row =>
        {
            AddReportField<SytenexReportTextAreaDisplayField>(row, 0, "Øvrige bemærkninger og/eller uddybning om hændelsesforløb mv. ved hændelsen", CaseCard.EventExplanatoryComments, "col-12");
        });
    }

    void BuildCommands(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column align-self-end");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex justify-content-end");

        // One component takes the shared EditCommand, the card id and the dialog title together
        // with the delete callback and the texts for its delete button and warning, all typed to
        // the model and form of this report.
        builder.OpenComponent<SytenexDeleteCaseCardCommand<DroughtEventReportCaseCardModel, DroughtEventReportCaseCardForm>>(4);
        builder.AddComponentParameter(5, "Command", EditCommand);
        builder.AddComponentParameter(6, "CaseCardId", (Guid?)CaseCard.CaseCardId);
        builder.AddComponentParameter(7, "DialogTitle", "Redigér hændelsesrapport (Tørke)");
        builder.AddComponentParameter(8, "Delete", EventCallback.Factory.Create<DroughtEventReportCaseCardModel>(this, Delete));
        builder.AddComponentParameter(9, "DeleteButtonText", "Slet hændelsesrapport");
        builder.AddComponentParameter(10, "DeleteWarningText", "Vil du slette hændelsesrapporten?");
        builder.CloseComponent();

        builder.OpenComponent<SytenexCommandButton>(11);
        builder.AddComponentParameter(12, "class", "btn btn-primary");
        // The explicit ICommand cast makes the parameter value have the interface type rather than
        // DelegateCommand.
        builder.AddComponentParameter(13, "Command", (ICommand)EditCommand);
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
            content.AddMarkupContent(0, "<i class=\"fa-duotone fa-pencil\"></i>\n<span>Redigér</span>")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps content in a Bootstrap "row" div. OpenRegion gives the caller's sequence number its
    /// own scope, so the fixed 0 to 2 numbers here, and the ones inside content, don't clash when
    /// the helper is called several times under one parent.
    /// </summary>
    static void AddRow(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.AddContent(2, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a single-item Bootstrap accordion that starts collapsed. All element ids come from
    /// id; for example "lossEventDisplay" yields the wrapper "lossEventDisplayAccordion" and the
    /// panel "lossEventDisplayCollapse", and the button's data-bs-target
    /// "#lossEventDisplayCollapse" must match that panel for the toggle to work.
    /// </summary>
    static void AddAccordion(RenderTreeBuilder builder, int sequence, string id, string title, RenderFragment body)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion");
        builder.AddAttribute(2, "id", $"{id}Accordion");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "accordion-item");
        // The header is emitted as raw markup with title interpolated directly, so the title is
        // placed into the HTML without further processing.
        builder.AddMarkupContent(5, $"<div class=\"accordion-header\" id=\"{id}\"><button class=\"accordion-button collapsed nested-accordion-btn\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#{id}Collapse\" aria-expanded=\"false\" aria-controls=\"{id}Collapse\">{title}</button></div>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "id", $"{id}Collapse");
        builder.AddAttribute(8, "class", "accordion-collapse collapse");
        builder.AddAttribute(9, "aria-labelledby", id);
        // data-bs-parent points back to the wrapper div, which Bootstrap uses to group collapse
        // panels under the same parent.
        builder.AddAttribute(10, "data-bs-parent", $"#{id}Accordion");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "accordion-body d-flex flex-column gap-4");
        builder.AddContent(13, body);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows plain text inside a half-width SytenexDisplayField; the text is added as the field's
    /// child content rather than as a parameter.
    /// </summary>
    static void AddTextField(RenderTreeBuilder builder, int sequence, string label, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexDisplayField>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "class", "col-6");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders any display component that takes Label, class and Value parameters. Value is boxed
    /// to object, so int, bool and string fields share this one helper, and the component type has
    /// to accept the value it is given.
    /// </summary>
    static void AddReportField<TComponent>(RenderTreeBuilder builder, int sequence, string label, object value, string cssClass = "col-6")
        where TComponent : IComponent
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TComponent>(0);
        builder.AddComponentParameter(1, "Label", label);
        // A null cssClass skips sequence 2 altogether; the remaining sequence numbers stay fixed,
        // so the diff still lines up across renders.
        if (cssClass != null)
        {
            builder.AddComponentParameter(2, "class", cssClass);
        }
        builder.AddComponentParameter(3, "Value", value);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Not static because EventCallback.Factory.Create needs this component as the callback
    /// receiver. The setter is wrapped in an EventCallback, and the expression is passed as
    /// ValueExpression next to Value and ValueChanged, the usual trio for a bound component
    /// parameter.
    /// </summary>
    void AddCheckbox(RenderTreeBuilder builder, int sequence, string label, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<SytenexDisplayCheckbox>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", (EventCallback<bool>?)EventCallback.Factory.Create<bool>(this, setValue));
        builder.AddComponentParameter(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
