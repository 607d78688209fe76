/*
 * Renders a read-only view of a terror-event report case card inside a DisplayCard, writing the
 * Blazor render tree by hand rather than through Razor markup. A header row shows the inspection
 * time and the last editor. Two Bootstrap accordions follow, one for the damage location and one
 * for the event, each filled with display components that read properties of CaseCard. Only the
 * checkbox components get ValueChanged callbacks, and those write straight back into the in-memory
 * CaseCard. For cards that are not historic, users holding the local assessor role also see an
 * edit button and a delete-command component. Both share EditCommand, and the delete component's
 * Delete callback removes the card through the injected CRUD API.
 */
using System;
using System.Linq.Expressions;
using Fenrerix.Client.Commands;
using Fenrerix.Client.Shared;
using Fenrerix.Client.Shared.CaseFile;
using Fenrerix.Domain.Core;
using Fenrerix.Models.CaseCards;
using Fenrerix.Models.CaseCards.Reports;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Fenrerix.Client.CaseCards.Reports
{
    /// <summary>
    /// CaseCard, CaseFile and IsHistoricCard are used here without being declared, so they come
    /// from CaseCardComponent; every render reads the current CaseCard instance, so replacing it on
    /// the base class changes what the next render shows.
    /// </summary>
    public class TerrorEventReportDisplayCard : CaseCardComponent<TerrorEventReportCaseCardModel>
    {
        /// <summary>
        /// Blazor's dependency injection sets this property before the component's lifecycle
        /// methods run; in this class only Delete uses it.
        /// </summary>
        [Inject] private ICaseCardCrudApi<TerrorEventReportCaseCardModel> CaseCardCrudApi { get; set; }

        /// <summary>
        /// One instance is handed to both the delete-command component and the edit button, so they
        /// refer to the same command object; nothing in this class assigns behaviour to it.
        /// </summary>
        public DelegateCommand EditCommand = new DelegateCommand();

        /// <summary>
        /// Sequence numbers must stay hard-coded literals that rise in source order, including
        /// across the nested fragments, because Blazor's diff matches frames by them; computing
        /// them or reusing one inside a loop or branch breaks incremental updates, so a new field
        /// needs fresh numbers rather than renumbering.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole body is passed as ChildContent of DisplayCard, and CaseCard is passed
            // alongside it, so the surrounding card chrome and the fields render from the same
            // model.
            builder.OpenComponent<DisplayCard>(0);
            builder.AddComponentParameter(1, "CaseCard", CaseCard);
            // The cast is needed because a bare lambda passed as object would get a natural
            // delegate type such as Action<RenderTreeBuilder>, and Blazor would then not treat it
            // as a render fragment.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(3, "div");
                // This outer flex-column div stays open until the very end of the fragment, so the
                // accordions and the optional action bar stack vertically with a uniform gap.
                content.AddAttribute(4, "class", "d-flex flex-column gap-4");

                content.OpenElement(5, "div");
                content.AddAttribute(6, "class", "row");
                content.OpenComponent<SytenexDisplayField>(7);
                content.AddComponentParameter(8, "Label", "Besigtigelsestidspunkt");
                content.AddComponentParameter(9, "class", "col-6");
                content.AddAttribute(10, "ChildContent", (RenderFragment)(field =>
                {
                    // When InspectionDate is null, the null-conditional yields null and the ??
                    // fallback text is shown; otherwise the formatted date and time from
                    // ToSytenexDateWithTime is rendered.
                    field.AddContent(11, CaseCard.InspectionDate?.ToSytenexDateWithTime() ?? "Ikke angivet");
                }));
                content.CloseComponent();
                // Markup content is inserted as raw HTML without encoding; these whitespace-only
                // fragments keep the spacing that Razor markup would have produced between
                // elements.
                content.AddMarkupContent(12, "\r\n            ");
                content.OpenComponent<SytenexDisplayField>(13);
                content.AddComponentParameter(14, "Label", "Taksator");
                content.AddComponentParameter(15, "class", "col-6");
                content.AddAttribute(16, "ChildContent", (RenderFragment)(field =>
                {
                    // If LastChangeTransaction is null, the value is null and AddContent renders
                    // no text, so the field shows its label with an empty body and no fallback.
                    field.AddContent(17, CaseCard.LastChangeTransaction?.UserName);
                }));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(18, "\r\n\r\n        ");

                // The accordion id here must match data-bs-parent on the collapse div below, and
                // the collapse id must match data-bs-target and aria-controls in the header
                // markup; renaming one without the others stops Bootstrap's script from toggling
                // the section.
                content.OpenElement(19, "div");
                content.AddAttribute(20, "class", "accordion");
                content.AddAttribute(21, "id", "damageLocationDisplayAccordion");
                content.OpenElement(22, "div");
                content.AddAttribute(23, "class", "accordion-item");
                // The header is emitted as static markup, so clicks on the button are handled only
                // by Bootstrap's JavaScript and not by Blazor; the "collapsed" class and
                // aria-expanded="false" match the collapse div starting without "show", so the
                // section opens closed.
                content.AddMarkupContent(24, "<div class=\"accordion-header\" id=\"damageLocationDisplay\"><button class=\"accordion-button collapsed nested-accordion-btn\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#damageLocationDisplayCollapse\" aria-expanded=\"false\" aria-controls=\"damageLocationDisplayCollapse\">\r\n                        Skadestedet\r\n                    </button></div>\r\n                ");
                content.OpenElement(25, "div");
                content.AddAttribute(26, "id", "damageLocationDisplayCollapse");
                // Without the "show" class, this body starts hidden on every render.
                content.AddAttribute(27, "class", "accordion-collapse collapse");
                content.AddAttribute(28, "aria-labelledby", "damageLocationDisplay");
                content.AddAttribute(29, "data-bs-parent", "#damageLocationDisplayAccordion");
                content.OpenElement(30, "div");
                content.AddAttribute(31, "class", "accordion-body d-flex flex-column gap-4");

                // Each "row" pairs a yes/no answer in one col-6 column with its free-text
                // elaboration in the other, so the two line up side by side.
                content.OpenElement(32, "div");
                content.AddAttribute(33, "class", "row");
                content.AddMarkupContent(34, "<h5>Generelle oplysninger om skadestedet</h5>\r\n                            ");
                content.OpenComponent<SytenexReportBoolDisplayField>(35);
                content.AddComponentParameter(36, "Label", "Tilhører det skaderamte en momsregistreret virksomhed?");
                content.AddComponentParameter(37, "class", "col-6");
                // Value is passed as whatever type the model property has, so the display
                // component's Value parameter type must match it or parameter assignment fails at
                // render time.
                content.AddComponentParameter(38, "Value", CaseCard.IsVatRegistered);
                content.CloseComponent();
                content.AddMarkupContent(39, "\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(40);
                content.AddComponentParameter(41, "Label", "Hvis 'ja' er valgt, beskriv virksomhedens art");
                content.AddComponentParameter(42, "class", "col-6");
                content.AddComponentParameter(43, "Value", CaseCard.CompanyType);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(44, "\r\n\r\n                        ");

                content.OpenElement(45, "div");
                content.AddAttribute(46, "class", "row");
                content.OpenComponent<SytenexReportBoolDisplayField>(47);
                content.AddComponentParameter(48, "Label", "Kan jorden være blevet forurenet ved skaden?");
                content.AddComponentParameter(49, "class", "col-6");
                content.AddComponentParameter(50, "Value", CaseCard.IsSoilContaminationFromDamagePossible);
                content.CloseComponent();
                content.AddMarkupContent(51, "\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(52);
                content.AddComponentParameter(53, "Label", "Hvis 'ja' er valgt, giv en kort beskrivelse");
                content.AddComponentParameter(54, "class", "col-6");
                content.AddComponentParameter(55, "Value", CaseCard.SoilContaminationDescription);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(56, "\r\n\r\n                        ");

                content.OpenElement(57, "div");
                content.AddAttribute(58, "class", "row");
                content.OpenComponent<SytenexReportBoolDisplayField>(59);
                content.AddComponentParameter(60, "Label", "Er der sket et driftstab?");
                content.AddComponentParameter(61, "class", "col-6");
                content.AddComponentParameter(62, "Value", CaseCard.HasThereBeenAnOperatingLoss);
                content.CloseComponent();
                content.AddMarkupContent(63, "\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(64);
                content.AddComponentParameter(65, "Label", "Hvis 'ja' er valgt, beskriv overordnet omfanget");
                content.AddComponentParameter(66, "class", "col-6");
                content.AddComponentParameter(67, "Value", CaseCard.OperatingLossDescription);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(68, "\r\n\r\n                        ");

                content.OpenElement(69, "div");
                content.AddAttribute(70, "class", "row");
                content.AddMarkupContent(71, "<h5>Spørgsmål om bygningens konstruktion</h5>\r\n                            ");
                // Integer fields such as the construction year and number of floors go to the int
                // display component; the ground floor area uses the string display component, so
                // it is shown exactly as stored.
                content.OpenComponent<SytenexReportIntDisplayField>(72);
                content.AddComponentParameter(73, "Label", "Opførelsesår");
                content.AddComponentParameter(74, "class", "col-6");
                content.AddComponentParameter(75, "Value", CaseCard.ConstructionYear);
                content.CloseComponent();
                content.AddMarkupContent(76, "\r\n                            ");
                content.OpenComponent<SytenexReportStringDisplayField>(77);
                content.AddComponentParameter(78, "Label", "Stue\u00ADetagens areal");
                content.AddComponentParameter(79, "class", "col-6");
                content.AddComponentParameter(80, "Value", CaseCard.GroundFloorArea);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(81, "\r\n\r\n                        ");

                // This row holds a single col-6 field, so the right half of the row stays empty.
                content.OpenElement(82, "div");
                content.AddAttribute(83, "class", "row");
                content.OpenComponent<SytenexReportIntDisplayField>(84);
                content.AddComponentParameter(85, "Label", "Antal etager");
                content.AddComponentParameter(86, "class", "col-6");
                content.AddComponentParameter(87, "Value", CaseCard.NumberOfFloors);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(88, "\r\n\r\n                        ");

                content.OpenElement(89, "div");
                content.AddAttribute(90, "class", "row");
                content.AddMarkupContent(91, "<h5>Spørgsmål om bygningens stand og lovlighed</h5>\r\n                            ");
                content.OpenComponent<SytenexReportBoolDisplayField>(92);
                content.AddComponentParameter(93, "Label", "Skønnes det, at bygningen\u00AD(/erne) er lovligt opført?");
                content.AddComponentParameter(94, "class", "col-6");
                content.AddComponentParameter(95, "Value", CaseCard.IsLegallyBuilt);
                content.CloseComponent();
                content.AddMarkupContent(96, "\r\n                            ");
                content.OpenComponent<SytenexReportBoolDisplayField>(97);
                content.AddComponentParameter(98, "Label", "Skønnes det, at servitut\u00ADter og lokal\u00ADplaner er overholdt?");
                content.AddComponentParameter(99, "class", "col-6");
                content.AddComponentParameter(100, "Value", CaseCard.RestrictionsAndPlansCompliedWith);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(101, "\r\n\r\n                        ");

                content.OpenElement(102, "div");
                content.AddAttribute(103, "class", "row");
                content.OpenComponent<SytenexReportBoolDisplayField>(104);
                content.AddComponentParameter(105, "Label", "Skønnes det, at ulovlige forhold har været medvirkende årsag til skadens omfang?");
                content.AddComponentParameter(106, "class", "col-6");
                content.AddComponentParameter(107, "Value", CaseCard.IllegalConditionsContributedToDamage);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(108, "\r\n\r\n                        ");

                content.OpenElement(109, "div");
                content.AddAttribute(110, "class", "d-flex flex-column");
                // The checkbox group is not a "row" but a vertical flex column, so each checkbox
                // sits on its own line under the shared question label.
                content.AddMarkupContent(111, "<label class=\"form-label col-6\">Skønnes det, at et eller flere af nedennævnte forhold har været medvirkende årsag til skaden, eller til at skaden er blevet større end ellers?</label>\r\n                            ");
                content.OpenComponent<SytenexDisplayCheckbox>(112);
                content.AddComponentParameter(113, "Label", "Forkert konstruktion eller udførsel");
                content.AddComponentParameter(114, "Value", CaseCard.FaultyConstruction);
                // Creating the callback with this as receiver means Blazor re-renders this
                // component after the property is set, so toggling a checkbox updates CaseCard in
                // memory and redraws the card; nothing here persists the change.
                content.AddComponentParameter(115, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.FaultyConstruction = value));
                // The cast makes the compiler build an expression tree rather than a delegate; by
                // Blazor's binding convention, input components use it to identify the bound model
                // property, for example for validation.
                content.AddComponentParameter(116, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.FaultyConstruction));
                content.CloseComponent();
                content.AddMarkupContent(117, "\r\n                            ");
                content.OpenComponent<SytenexDisplayCheckbox>(118);
                content.AddComponentParameter(119, "Label", "Uegnede materialer");
                content.AddComponentParameter(120, "Value", CaseCard.UnsuitedMaterials);
                content.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.UnsuitedMaterials = value));
                content.AddComponentParameter(122, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.UnsuitedMaterials));
                content.CloseComponent();
                content.AddMarkupContent(123, "\r\n                            ");
                content.OpenComponent<SytenexDisplayCheckbox>(124);
                content.AddComponentParameter(125, "Label", "Dårlig vedligeholdelse");
                content.AddComponentParameter(126, "Value", CaseCard.BadMaintenance);
                content.AddComponentParameter(127, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.BadMaintenance = value));
                content.AddComponentParameter(128, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.BadMaintenance));
                content.CloseComponent();
                content.AddMarkupContent(129, "\r\n                            ");
                content.OpenComponent<SytenexDisplayCheckbox>(130);
                content.AddComponentParameter(131, "Label", "Manglende tilsyn");
                content.AddComponentParameter(132, "Value", CaseCard.LackingSupervision);
                content.AddComponentParameter(133, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.LackingSupervision = value));
                content.AddComponentParameter(134, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.LackingSupervision));
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(135, "\r\n\r\n                        ");

                content.OpenElement(136, "div");
                content.AddAttribute(137, "class", "row");
                content.AddMarkupContent(138, "<h5>Øvrige bemærkninger og/eller uddybninger om bygningens konstruktion, placering m.v.</h5>\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(139);
                // This text area and the similar ones below get no "class" parameter, unlike the
                // paired fields above, so they are not limited to a half-width column.
                content.AddComponentParameter(140, "Label", "Bemærkninger (uddybninger af skøn mv.) - Én beskrivelse pr. bygning.");
                content.AddComponentParameter(141, "Value", CaseCard.BuildingExplanatoryComments);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(142, "\r\n\r\n                        ");

                content.OpenElement(143, "div");
                content.AddAttribute(144, "class", "row");
                content.AddMarkupContent(145, "<h5>Generelt vedrørende motorkøretøjet/-erne</h5>\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(146);
                content.AddComponentParameter(147, "Label", "Oplysninger om ejerform (ejer, arbejdsgiver, leaset)");
                content.AddComponentParameter(148, "Value", CaseCard.OwnershipDescription);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(149, "\r\n\r\n                        ");

                content.OpenElement(150, "div");
                content.AddAttribute(151, "class", "row");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(152);
                // The label text is long, so it depends on the display component and row width to
                // wrap it.
                content.AddComponentParameter(153, "Label", "Hvis der er tale om et køretøj, så indsæt oplysninger om registreringsnummer, stelnummer, om køretøjet indgår i moms-regnskab og anden relevant information (fabrikat, type, farve, årgang og kilometerstand ved skaden). Hvis der er flere køretøjer, skal du i stedet vedhæfte en samlet oversigt.");
                content.AddComponentParameter(154, "Value", CaseCard.RelevantVehicleInformation);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(155, "\r\n\r\n                        ");

                content.OpenElement(156, "div");
                content.AddAttribute(157, "class", "row");
                content.AddMarkupContent(158, "<h5>Generelt vedrørende jernbanekøretøjet/-erne</h5>\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(159);
                content.AddComponentParameter(160, "Label", "Data om jernbanekøretøjet (litra nr.)");
                content.AddComponentParameter(161, "Value", CaseCard.RailwayData);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(162, "\r\n\r\n                        ");

                content.OpenElement(163, "div");
                content.AddAttribute(164, "class", "row");
                content.AddMarkupContent(165, "<h5>Generelt vedrørende skibet/-ene</h5>\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(166);
                content.AddComponentParameter(167, "Label", "Data om skibet (registreringsinformation)");
                content.AddComponentParameter(168, "Value", CaseCard.ShipData);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(169, "\r\n\r\n                        ");

                content.OpenElement(170, "div");
                content.AddAttribute(171, "class", "row");
                content.AddMarkupContent(172, "<h5>Øvrige bemærkninger og/eller uddybninger om genstanden/det skaderamte m.v.</h5>\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(173);
                content.AddComponentParameter(174, "Label", "Bemærkninger (uddybninger af skøn m.v.)");
                content.AddComponentParameter(175, "Value", CaseCard.DamageExplanatoryComments);
                content.CloseComponent();
                content.CloseElement();

                // These four closes unwind, in order, the accordion-body, the collapse div, the
                // accordion-item and the accordion opened at sequence 19.
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(176, "\r\n\r\n        ");

                // The second accordion repeats the first one's structure with its own ids; the two
                // ids must stay unique on the page, or Bootstrap's toggle targets would also hit
                // the other accordion.
                content.OpenElement(177, "div");
                content.AddAttribute(178, "class", "accordion");
                content.AddAttribute(179, "id", "lossEventDisplayAccordion");
                content.OpenElement(180, "div");
                content.AddAttribute(181, "class", "accordion-item");
                content.AddMarkupContent(182, "<div class=\"accordion-header\" id=\"lossEventDisplay\"><button class=\"accordion-button collapsed nested-accordion-btn\" type=\"button\" data-bs-toggle=\"collapse\" data-bs-target=\"#lossEventDisplayCollapse\" aria-expanded=\"false\" aria-controls=\"lossEventDisplayCollapse\">\r\n                        Hændelsen\r\n                    </button></div>\r\n                ");
                content.OpenElement(183, "div");
                content.AddAttribute(184, "id", "lossEventDisplayCollapse");
                content.AddAttribute(185, "class", "accordion-collapse collapse");
                content.AddAttribute(186, "aria-labelledby", "lossEventDisplay");
                content.AddAttribute(187, "data-bs-parent", "#lossEventDisplayAccordion");
                content.OpenElement(188, "div");
                content.AddAttribute(189, "class", "accordion-body d-flex flex-column gap-4");

                content.OpenElement(190, "div");
                content.AddAttribute(191, "class", "row");
                // The two line breaks in this markup string only add whitespace in the HTML and do
                // not change the layout.
                content.AddMarkupContent(192, "<h5>Generelle oplysninger om hændelsen</h5>\r\n\r\n                            ");
                content.OpenElement(193, "div");
                content.AddAttribute(194, "class", "d-flex flex-column");
                content.AddMarkupContent(195, "<label class=\"form-label\">Årsag til skaden (eventuelt flere)</label>\r\n                                ");
                content.OpenComponent<SytenexDisplayCheckbox>(196);
                // Each cause is a separate bool on the model, so any combination can be ticked;
                // for example, choosing both chemical and biological leaves Chemical and
                // Biological true while the others stay false.
                content.AddComponentParameter(197, "Label", "Nuklear (N)");
                content.AddComponentParameter(198, "Value", CaseCard.Nuclear);
                content.AddComponentParameter(199, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.Nuclear = value));
                content.AddComponentParameter(200, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.Nuclear));
                content.CloseComponent();
                content.AddMarkupContent(201, "\r\n                                ");
                content.OpenComponent<SytenexDisplayCheckbox>(202);
                content.AddComponentParameter(203, "Label", "Biologisk (B)");
                content.AddComponentParameter(204, "Value", CaseCard.Biological);
                content.AddComponentParameter(205, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.Biological = value));
                content.AddComponentParameter(206, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.Biological));
                content.CloseComponent();
                content.AddMarkupContent(207, "\r\n                                ");
                content.OpenComponent<SytenexDisplayCheckbox>(208);
                content.AddComponentParameter(209, "Label", "Kemisk (C)");
                content.AddComponentParameter(210, "Value", CaseCard.Chemical);
                content.AddComponentParameter(211, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.Chemical = value));
                content.AddComponentParameter(212, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.Chemical));
                content.CloseComponent();
                content.AddMarkupContent(213, "\r\n                                ");
                content.OpenComponent<SytenexDisplayCheckbox>(214);
                content.AddComponentParameter(215, "Label", "Radioaktiv (R)");
                content.AddComponentParameter(216, "Value", CaseCard.Radioactive);
                content.AddComponentParameter(217, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.Radioactive = value));
                content.AddComponentParameter(218, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.Radioactive));
                content.CloseComponent();
                content.AddMarkupContent(219, "\r\n                                ");
                content.OpenComponent<SytenexDisplayCheckbox>(220);
                content.AddComponentParameter(221, "Label", "Andet");
                content.AddComponentParameter(222, "Value", CaseCard.Other);
                content.AddComponentParameter(223, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => CaseCard.Other = value));
                content.AddComponentParameter(224, "ValueExpression", (Expression<Func<bool>>)(() => CaseCard.Other));
                content.CloseComponent();
                // The first close ends the checkbox column; the second ends the row that holds the
                // heading.
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(225, "\r\n\r\n                        ");

                content.OpenElement(226, "div");
                content.AddAttribute(227, "class", "row");
                content.AddMarkupContent(228, "<h5>Øvrige bemærkninger og/eller uddybninger om hændelsesforløbet m.v. ved hændelsen</h5>\r\n                            ");
                content.OpenComponent<SytenexReportTextAreaDisplayField>(229);
                content.AddComponentParameter(230, "Label", "Bemærkninger (uddybninger af skøn m.v.)");
                content.AddComponentParameter(231, "Value", CaseCard.EventExplanatoryComments);
                content.CloseComponent();
                content.CloseElement();

                // As after the first accordion, these closes end the body, collapse, item and
                // accordion divs opened from sequence 177.
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();
                content.CloseElement();

                // A historic card emits no frames from 232 to 252, so the outer div closes right
                // after the second accordion and neither the edit button nor the delete action
                // appears.
                if (!IsHistoricCard)
                {
                    content.OpenComponent<CaseFileAuthorizeView>(232);
                    // Only users whose case-file role matches LocalAssessor are shown the child
                    // content; for anyone else the authorize view renders the actions hidden.
                    content.AddComponentParameter(233, "CaseFileRoles", (CaseFileRole?)CaseFileRole.LocalAssessor);
                    content.AddAttribute(234, "ChildContent", (RenderFragment)(authorized =>
                    {
                        authorized.OpenElement(235, "div");
                        // align-self-end pushes this narrow col-3 column to the right edge of the
                        // outer flex column, and the inner justify-content-end right-aligns the
                        // two actions inside it.
                        authorized.AddAttribute(236, "class", "d-flex flex-column col-3 align-self-end");
                        authorized.OpenElement(237, "div");
                        authorized.AddAttribute(238, "class", "d-flex justify-content-end");
                        // The component is generic over the display model and the form type, so it
                        // is bound to this report kind; it gets the shared EditCommand, the card
                        // id, the dialog title and the texts for the delete button and the
                        // confirmation warning.
                        authorized.OpenComponent<SytenexDeleteCaseCardCommand<TerrorEventReportCaseCardModel, TerrorEventReportCaseCardForm>>(239);
                        authorized.AddComponentParameter(240, "Command", EditCommand);
                        // CaseCardId is read at render time, so the component always receives the
                        // id of the card currently being displayed.
                        authorized.AddComponentParameter(241, "CaseCardId", (Guid?)CaseCard.CaseCardId);
                        authorized.AddComponentParameter(242, "DialogTitle", "Redigér hændelsesrapport");
                        // The method group is wrapped with this as receiver, so once Delete's task
                        // completes Blazor re-renders this component.
                        authorized.AddComponentParameter(243, "Delete", EventCallback.Factory.Create<TerrorEventReportCaseCardModel>(this, Delete));
                        authorized.AddComponentParameter(244, "DeleteButtonText", "Slet hændelsesrapport");
                        authorized.AddComponentParameter(245, "DeleteWarningText", "Vil du slette hændelsesrapporten?");
                        authorized.CloseComponent();
                        authorized.AddMarkupContent(246, "\r\n                        ");
                        authorized.OpenComponent<SytenexCommandButton>(247);
                        authorized.AddComponentParameter(248, "class", "btn btn-primary");
                        // The button receives the same EditCommand instance that was given to the
                        // delete-command component, which ties the two together.
                        authorized.AddComponentParameter(249, "Command", (ICommand)EditCommand);
                        authorized.AddAttribute(250, "ChildContent", (RenderFragment)(button =>
                        {
                            // The icon and the text are separate markup frames inside the button's
                            // child content; both are static HTML and not encoded.
                            button.AddMarkupContent(251, "<i class=\"fa-duotone fa-pencil\"></i>\r\n                            ");
                            button.AddMarkupContent(252, "<span>Redigér</span>");
                        }));
                        authorized.CloseComponent();
                        authorized.CloseElement();
                        authorized.CloseElement();
                    }));
                    content.CloseComponent();
                }

                // This close ends the outer flex-column div opened at sequence 3, after the
                // optional action bar.
                content.CloseElement();
            }));
            // Closing the DisplayCard component finishes the single top-level frame this method
            // emits.
            builder.CloseComponent();
        }

        /// <summary>
        /// Handles the delete callback from the delete-command component; the ids are taken from
        /// the component's own CaseFile and CaseCard, not from the model argument.
        /// </summary>
        private async Task Delete(TerrorEventReportCaseCardModel model)
        {
            // The call is awaited, so an exception from the API propagates to the EventCallback
            // invocation, and Blazor's re-render happens only after the delete has finished.
            await CaseCardCrudApi.DeleteAsync(CaseFile.CaseFileId, CaseCard.CaseCardId);
        }

    }
}
