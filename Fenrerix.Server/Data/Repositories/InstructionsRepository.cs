/*
 * Read-only access to the two instruction sets, one keyed by case card type and one by create
 * step, each in its own table.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;

namespace Fenrerix.Server.Data;

public class InstructionsRepository(FenrerixDbContext db) : IInstructionsRepository
{
    public IQueryable<Instruction<CaseCardType>> GetAllCaseCardInstructions() => db.CaseCardInstructions;

    public IQueryable<Instruction<CreateStepEnum>> GetAllCreateStepInstructions() => db.CreateStepInstructions;
}
