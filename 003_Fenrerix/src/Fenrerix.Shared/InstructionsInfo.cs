/*
 * Bundles the instructions for case cards and for creation steps; both lists start empty.
 */
using Fenrerix.Models;

namespace Fenrerix.Shared;

public class InstructionsInfo
{
    public IEnumerable<CaseCardInstructionModel> CaseCardInstructions { get; set; } = [];
    public IEnumerable<CreationStepInstructionModel> CreationStepInstructions { get; set; } = [];
}
