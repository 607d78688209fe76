using Microsoft.AspNetCore.Components;
using Fenrerix.Models.CaseCards;

namespace Fenrerix.Client.CaseCards;

public partial class InternalNotesCaseCardForm : CaseCardForm<InternalNotesCaseCardModel>
{

}
