using Microsoft.AspNetCore.Components;
using Fenrerix.Models.CaseCards;
using System.ComponentModel.DataAnnotations;

namespace Fenrerix.Client.CaseCards
{
    public partial class InspectionAppointmentCaseCardForm : CaseCardForm<InspectionAppointmentCaseCardModel>
    {

    }
}
