/*
 * Pairs an instruction text with the CreateStepEnum step it belongs to, through IInstructionModel.
 */
using Fenrerix.Domain.Core;

namespace Fenrerix.Models;

public class CreationStepInstructionModel : IInstructionModel<CreateStepEnum>
{
    public string? Text { get; set; }
    public CreateStepEnum Enum { get; set; }
}
