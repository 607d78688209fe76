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
    [HttpGet]
    public async Task<InstructionsInfo> GetAll() => new()
    {
        CaseCardInstructions = await GetCaseCardInstructions(),
        CreationStepInstructions = await GetCreateStepInstructions()
    };

    [HttpGet("casecards")]
    public async Task<List<CaseCardInstructionModel>> GetCaseCardInstructions()
        => await repository.GetAllCaseCardInstructions().Select(x => new CaseCardInstructionModel { Enum = x.Enum, Text = x.Text }).ToListAsync();

    [HttpGet("createstep")]
    public async Task<List<CreationStepInstructionModel>> GetCreateStepInstructions()
        => await repository.GetAllCreateStepInstructions().Select(x => new CreationStepInstructionModel { Enum = x.Enum, Text = x.Text }).ToListAsync();

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPut("casecard")]
    public Task<IActionResult> PutCaseCardInstruction(CaseCardInstructionModel model)
        => Put(repository.GetAllCaseCardInstructions(), model.Enum, model.Text);

    [Authorize(Roles = nameof(BaseRole.SystemAdministrator))]
    [HttpPut("createstep")]
    public Task<IActionResult> PutCreateStepInstruction(CreationStepInstructionModel model)
        => Put(repository.GetAllCreateStepInstructions(), model.Enum, model.Text);

    private async Task<IActionResult> Put<T>(IQueryable<Instruction<T>> instructions, T key, string? text) where T : struct, Enum
    {
        var instruction = (await instructions.ToListAsync()).SingleOrDefault(x => EqualityComparer<T>.Default.Equals(x.Enum, key));
        if (instruction == null)
            db.Add(instruction = new Instruction<T> { Enum = key });
        instruction.Text = text ?? string.Empty;
        await db.SaveChangesAsync();
        return NoContent();
    }
}
