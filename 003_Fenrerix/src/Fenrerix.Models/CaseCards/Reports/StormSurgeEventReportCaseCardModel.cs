/*
 * Storm surge report card; it has exactly the fields and validation of the water event report.
 */
namespace Fenrerix.Models.CaseCards.Reports;

public class StormSurgeEventReportCaseCardModel : WaterEventReportCaseCardModel
{
}
