/*
 * Common base type for the event report cards; it adds no members of its own.
 */
namespace Fenrerix.Models.CaseCards.Reports;

public class EventReportCaseCardModel : CaseCardModel
{
}
