/*
 * Serves and stores the instruction texts for case-card types and claim-wizard steps. Reads go
 * through AllOf, which pads the stored rows out to one row per enum value, so the client always
 * gets a complete list. Writes go through Put, which updates the matching row or adds a new one
 * and then saves through the shared db context. Only the two PUT actions require the system
 * administrator role.
 */
using Fenrerix.Data.Repositories;
using Fenrerix.Domain;
using Fenrerix.Domain.Core;
using Fenrerix.Models;
using Fenrerix.Server.Data;
using Fenrerix.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace Fenrerix.Server.Controllers;

/// <summary>
/// The instruction texts shown on the case cards and the claim wizard's steps; administrators write them.
/// </summary>
[ApiController]
[Route("api/instructions")]
public class InstructionsController(IInstructionsRepository repository, FenrerixDbContext db) : ControllerBase
{
    /// <summary>
    /// The two lists are awaited one after the other rather than in parallel.
    /// </summary>
    [HttpGet]
    public async Task<InstructionsInfo> GetAll() => new()
    {
        CaseCardInstructions = await GetCaseCardInstructions(),
        CreationStepInstructions = await GetCreateStepInstructions()
    };

    [HttpGet("casecards")]
    public Task<List<CaseCardInstructionModel>> GetCaseCardInstructions()
        => AllOf<CaseCardType, CaseCardInstructionModel>(repository.GetAllCaseCardInstructions());

    [HttpGet("createstep")]
    public Task<List<CreationStepInstructionModel>> GetCreateStepInstructions()
        => AllOf<CreateStepEnum, CreationStepInstructionModel>(repository.GetAllCreateStepInstructions());

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPut("casecard")]
    public Task<IActionResult> PutCaseCardInstruction(CaseCardInstructionModel model)
        => Put(repository.GetAllCaseCardInstructions(), model.Enum, model.Text);

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPut("createstep")]
    public Task<IActionResult> PutCreateStepInstruction(CreationStepInstructionModel model)
        => Put(repository.GetAllCreateStepInstructions(), model.Enum, model.Text);

    /// <summary>One row for each card type or wizard step, with its stored text or empty.</summary>
    private static async Task<List<TModel>> AllOf<T, TModel>(IQueryable<Instruction<T>> instructions)
        where T : struct, Enum where TModel : IInstructionModel<T>, new()
    {
        // All stored rows are loaded once and matched in memory, so no query runs per enum value.
        var stored = await instructions.ToListAsync();
        // Example: for an enum of three values with one stored row, the result has three rows, two
        // of them with empty text. Stored rows whose value is not in the enum are left out, and
        // for duplicate keys the first is used.
        return Enum.GetValues<T>().Select(key => new TModel
        {
            Enum = key, Text = stored.FirstOrDefault(x => EqualityComparer<T>.Default.Equals(x.Enum, key))?.Text ?? string.Empty
        }).ToList();
    }

    private async Task<IActionResult> Put<T>(IQueryable<Instruction<T>> instructions, T key, string? text) where T : struct, Enum
    {
        // SingleOrDefault throws InvalidOperationException if two stored rows share the key.
        var instruction = (await instructions.ToListAsync()).SingleOrDefault(x => EqualityComparer<T>.Default.Equals(x.Enum, key));
        if (instruction == null)
            db.Add(instruction = new Instruction<T> { Enum = key });
        // Null text is stored as empty, the same value AllOf reports for a missing row.
        instruction.Text = text ?? string.Empty;
        await db.SaveChangesAsync();
        return NoContent();
    }
}
