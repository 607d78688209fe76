/*
 * Returns instructions as two separate queries, one keyed by case card type and one by create
 * step.
 */
using System.Linq;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Data.Repositories;

public interface IInstructionsRepository
{
    IQueryable<Instruction<CaseCardType>> GetAllCaseCardInstructions();
    IQueryable<Instruction<CreateStepEnum>> GetAllCreateStepInstructions();
}
