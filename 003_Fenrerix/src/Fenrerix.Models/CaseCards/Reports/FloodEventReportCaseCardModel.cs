/*
 * Flood report card; it has exactly the fields and validation of the water event report.
 */
namespace Fenrerix.Models.CaseCards.Reports;

public class FloodEventReportCaseCardModel : WaterEventReportCaseCardModel
{
}
